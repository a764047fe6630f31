namespace DraviNor.Model
{
    /// <summary>
    /// Menu item type codes, roller-shutter action codes and the results of
    /// SiteConnection.Login.
    /// </summary>
    public static class Constants
    {
        public const byte MenuItemArming = 1;
        public const byte MenuItemArmingForced = 2;
        public const byte MenuItemDisarming = 3;
        public const byte MenuItemWicket = 33;
        public const byte MenuItemOutputAll = 34;
        public const byte MenuItemOutputNone = 35;
        public const byte MenuItemFire = 38;
        public const byte MenuItemPanic = 39;
        public const byte MenuItemFilmingStart = 42;
        public const byte MenuItemRollerShutter = 93;
        public const byte MenuItemSleepTime = 95;
        public const byte MenuItemInputLockAll = 96;
        public const byte MenuItemInputUnlockAll = 97;
        /// <summary>
        /// The user's own action sequence; its actions are stored as menu items of place 2.
        /// </summary>
        public const byte MenuItemUser = 98;

        /// <summary>
        /// Roller-shutter actions: up, down, stop, and move to the given position.
        /// </summary>
        public const byte RollerShutterActionOpening = 0;
        public const byte RollerShutterActionClosing = 1;
        public const byte RollerShutterActionStopping = 2;
        public const byte RollerShutterActionMoving = 3;

        /// <summary>
        /// Login results other than 0 (success).
        /// </summary>
        public const int ErrorWrongLogin = -100;
        public const int ErrorNotSupportedNeo = -201;
        public const int ErrorNotSupportedUser = -202;
        public const int ErrorUnknownDevice = -203;
        public const int ErrorNotSupportedNeoCard = -204;
        public const int ErrorSingleIoRequired = -205;
        public const int ErrorNotSupportedNeoNet = -206;
        public const int ErrorNotSupportedNeoSerial = -3;
        public const int ErrorAuthentication = 3;
        public const int ErrorNotStarted = 2;
        public const int ErrorRunning = 7;
        public const int ErrorAuthenticationIoData = -5;
        public const int ErrorConnection = -6;
    }
}
