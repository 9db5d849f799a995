/* Stand-in for the Windows COM runtime (oleaut32.dll) and user32.dll, absent under Mono:
   MilleSSO.dll.config maps both names to this library. There is no running object table
   to register in and no window manager to ask, so registration hands out a number and
   no window is ever in the foreground. */
static int last_registration;

int RegisterActiveObject(void *punk, void *rclsid, unsigned int flags, int *registration)
{
    *registration = ++last_registration;
    return 0;
}

int RevokeActiveObject(int registration, void *reserved)
{
    return 0;
}

void *GetForegroundWindow(void)
{
    return 0;
}
