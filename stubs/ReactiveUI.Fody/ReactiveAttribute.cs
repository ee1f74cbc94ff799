// Stands in for ReactiveUI.Fody's attribute: compiled into the plug-in, read and dropped by ModuleWeaver.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
