using Logger.Core;

namespace BinaryDataManager.Misc
{
    /// <summary>
    /// The binary manager logs through one shared logger; a host configures the logger to see it.
    /// </summary>
    public class BinaryLogger
    {
        private static readonly LordevelNativeFacade sharedInstance = new LordevelNativeFacade("BinaryDataManager");

        public static LordevelNativeFacade getSharedInstance => sharedInstance;
    }
}
