// Stand-in for ReactiveUI.Fody.Helpers (ReactiveUI.Fody is not served): the attribute its weaver looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>An auto-property whose setter the weaver turns into RaiseAndSetIfChanged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
