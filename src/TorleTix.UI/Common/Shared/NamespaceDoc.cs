namespace TorleTix.UI.Common.Shared
{
    /// <summary>
    /// Общие типы, используемые несколькими частями библиотеки.
    /// </summary>
    /// <remarks>Nothing else is declared here yet; this type keeps the namespace, which callers
    /// import, in the assembly.</remarks>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
