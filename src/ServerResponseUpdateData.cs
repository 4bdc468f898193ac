/*
 * JSON shape of the update reply: a save flag and settings that hold one integer version each for
 * iOS and Android.
 */
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponseUpdateRaw
{
    [UsedImplicitly]
    public bool success;

    [UsedImplicitly]
    public ServerResponseUpdateData data;
}

public class ServerResponseUpdateData
{
    public bool save;

    public ServerRespnseSettings settings;
}

public class ServerRespnseSettings
{
    public int version_ios;
    public int version_android;
}
