/*
 * The random source every module draws from.
 */
namespace DraviBex.SharedLogic.Modules
{
    public class RandomModule
    {
        private readonly System.Random _random = new System.Random();

        /// <summary>
        /// A whole number from min up to, but not including, max.
        /// </summary>
        public int RandomInt(int min, int max)
        {
            return _random.Next(min, max);
        }

        public int RandomInt(int max)
        {
            return _random.Next(max);
        }
    }
}
