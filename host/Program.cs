// The Android host's part, headless: filled in when csApp builds (see README).
namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Console.WriteLine("csApp is not built yet; see README.");
            return 0;
        }
    }
}
