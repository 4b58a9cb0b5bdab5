namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

internal static class FileLockExceptionClassifier
{
    private const int ERROR_SHARING_VIOLATION = 32;
    private const int ERROR_LOCK_VIOLATION = 33;
    private const int LINUX_EWOULDBLOCK = 11;

    /// <summary>
    /// True when the file is held by another process: the low word of the HResult carries the
    /// Win32 sharing or lock violation code. On Linux the exclusive open's lock is refused with
    /// the bare errno EWOULDBLOCK as the HResult.
    /// </summary>
    public static bool IsFileLocked(IOException exception) =>
        (exception.HResult & 0xFFFF) is ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION ||
        (OperatingSystem.IsLinux() && exception.HResult == LINUX_EWOULDBLOCK);
}
