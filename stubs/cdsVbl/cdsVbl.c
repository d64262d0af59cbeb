/*
 * Stand-in for cdsVbl.dll, the vendor's native licensing client, which cannot be had here.
 * It is the client of a licence service, so this stand-in always refuses: every request returns
 * the one refusal code CDS_VBL_REFUSED, and cdsVblGetErrMessage says that the licence service
 * refused the request. The build compiles it with x86_64-w64-mingw32-gcc and embeds it in
 * MelleTor.exe as MelleTor.Resources.cdsVbl.dll.
 */
#define CDS_VBL_API __declspec(dllexport)
#define CDS_VBL_REFUSED 1

CDS_VBL_API int cdsVblRegisterInstallation(const char *productKey, const char *bundleName, const char *chwsUrl)
{
    return CDS_VBL_REFUSED;
}

CDS_VBL_API int cdsVblRequestLicense(const char *bundleName)
{
    return CDS_VBL_REFUSED;
}

CDS_VBL_API int cdsVblDownloadLicense(const char *bundleName)
{
    return CDS_VBL_REFUSED;
}

CDS_VBL_API const char *cdsVblGetErrMessage(int errorCode)
{
    return "The licence service refused the request.";
}
