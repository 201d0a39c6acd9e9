/*
 * Stand-in for the one call BrireRen makes into the Windows service control manager
 * (ADVAPI32.DLL SetServiceStatus). Under Mono the service host is mono-service, which keeps
 * no status table: the call reports success and does nothing else. BrireRen.exe.config's
 * dllmap points the import here.
 */
int SetServiceStatus(void *hServiceStatus, void *lpServiceStatus)
{
    (void)hServiceStatus;
    (void)lpServiceStatus;
    return 1;
}
