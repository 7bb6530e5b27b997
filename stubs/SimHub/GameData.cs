// Stand-in for the host's game data: the frame the host hands to DataUpdate, with only the
// members the plug-ins read, all settable so that a frame can be read from JSON. The real host
// program is not rebuilt here.
namespace GameReaderCommon
{
    public class GameData
    {
        public string GameName { get; set; }

        public bool GameRunning { get; set; }

        public bool GameInMenu { get; set; }

        public bool GamePaused { get; set; }

        public bool GameReplay { get; set; }

        /// <summary>
        /// The sample of the frame before; null on the first frame.
        /// </summary>
        public StatusData OldData { get; set; }

        public StatusData NewData { get; set; }
    }

    public class StatusData
    {
        public double SpeedKmh { get; set; }

        public string CarId { get; set; }

        public string Gear { get; set; }
    }
}
