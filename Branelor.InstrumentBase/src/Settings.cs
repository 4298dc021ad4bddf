/*
 * Holds two settings, with defaults Version 1 and Notify true.
 */
namespace Branelor.InstrumentBase
{
    public class Settings
    {
        public int Version { get; set; }
        public bool Notify { get; set; }


        public Settings()
        {
            Version = 1;
            Notify = true;
        }
    }
}
