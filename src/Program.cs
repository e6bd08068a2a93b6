namespace CaveIn
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Disposing the game releases its graphics resources once Run returns.
            using (CaveInGame game = new CaveInGame())
            {
                game.Run();
            }
        }
    }
}
