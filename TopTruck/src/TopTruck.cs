namespace TopTruck
{
    /// <summary>
    /// The game's fixed sizes: stars a level can earn and levels in a pack (a 6 by 2 grid).
    /// </summary>
    public class TopTruck
    {
        public const int MAX_STARS = 3;
        public const int MAX_LEVELS = 12;

        public enum Level { Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9, Level10, Level11, Level12 }
    }
}
