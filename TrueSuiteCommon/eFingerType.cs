namespace TrueSuite.OAE.Domain
{
    /// <summary>
    /// A finger, by the finger ID that quick launch is started with.
    /// </summary>
    public enum eFingerType
    {
        RIGHT_THUMB = 1,
        RIGHT_INDEX = 2,
        RIGHT_MIDDLE = 3,
        RIGHT_RING = 4,
        RIGHT_LITTLE = 5,
        LEFT_THUMB = 6,
        LEFT_INDEX = 7,
        LEFT_MIDDLE = 8,
        LEFT_RING = 9,
        LEFT_LITTLE = 10
    }
}
