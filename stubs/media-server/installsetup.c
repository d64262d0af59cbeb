/*
 * Plain stand-in for installsetup.exe, the installer of PSpice for TI, which cannot be had here.
 * It installs nothing and exits 0, so that the installing window goes on to the library step,
 * the licence download and the finish window. serve.sh compiles it with x86_64-w64-mingw32-gcc
 * and serves it as the media when no media folder is given.
 */
int main(void)
{
    return 0;
}
