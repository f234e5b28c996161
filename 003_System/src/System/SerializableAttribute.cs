/*
 * Declares a member-free marker attribute for classes, structs, enums and delegates, not inherited
 * by derived types.
 */
namespace System
{
    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Enum |
    AttributeTargets.Delegate,
    Inherited = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    sealed class SerializableAttribute : Attribute
    {
        public SerializableAttribute()
        {
        }
    }
}
