/*
 * Declares a marker attribute that applies only to fields and is not inherited.
 */
namespace System
{
    [AttributeUsage
    (AttributeTargets.Field,
    Inherited = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    sealed class NonSerializedAttribute : Attribute
    {
        public NonSerializedAttribute()
        {
        }
    }
}
