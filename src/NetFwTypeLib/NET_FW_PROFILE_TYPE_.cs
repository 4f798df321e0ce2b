namespace NetFwTypeLib
{
    /// <summary>
    /// Profile selector for GetProfileByType; CURRENT picks the active profile.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE_")]
    public enum NET_FW_PROFILE_TYPE_ : int
    {
        NET_FW_PROFILE_DOMAIN = 0,
        NET_FW_PROFILE_STANDARD = 1,
        NET_FW_PROFILE_CURRENT = 2,
        NET_FW_PROFILE_TYPE_MAX = 3,
    }
}
