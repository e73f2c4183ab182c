namespace Ldcommon.ErrorRec
{
    /// <summary>
    /// Messages that the reports leave in gcErrormessage.
    /// </summary>
    public static class errcode
    {
        public const string lderr002 = "Connection Not Open";
        public const string lderr185 = "Non 64Bit Process not allowed on this computer";
    }
}
