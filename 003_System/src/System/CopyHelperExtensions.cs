namespace System
{
    using Reflection;

    /// <summary>
    /// Einfacher CopyHelper, der mittels Reflection funktioniert.
    /// </summary>
    public static class CopyHelperExtensions
    {
        /// <summary>
        /// Kopiert die Werte von einem Objekt, in das andere Objekt.
        /// </summary>
        /// <typeparam name="T">Der Typ der Objekte.</typeparam>
        /// <param name="source">Das Objekt </param>
        /// <param name="target">Das Objekt, in das die Werte kopiert werden sollen.</param>
        public static void CopyTo<T>(this T source, T target)
        {
            // Checked before reflection so a null argument fails with a named parameter instead of
            // inside GetValue or SetValue.
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");

            // Uses the static type T, so properties that exist only on a derived runtime type are
            // not copied.
            foreach (var info in typeof(T).GetRuntimeProperties())
            {
                // Read-only properties are skipped, and so is any property whose type name
                // contains "EntitySet". Values are assigned as they are, so reference-typed
                // properties end up shared by both objects.
                if (info.CanWrite && !info.PropertyType.Name.Contains("EntitySet"))
                {
                    var value = info.GetValue(source, null);
                    info.SetValue(target, value, null);
                }
            }
        }
    }
}
