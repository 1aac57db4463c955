/// <summary>
/// Message names of the local service.
/// </summary>
public static class ProtoSocket
{
    public const string getAppType = "getAppType";

    public const string getIpd = "getIpd";

    public const string setIpd = "setIpd";
}
