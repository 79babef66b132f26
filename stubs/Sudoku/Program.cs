// Stand-in for the MiviRia Sudoku game, which this repository does not hold:
// it prints the folder it runs from and the language that the setup wrote, then exits.
using System;
using System.IO;

namespace ElsaTec.Desktop
{
    public static class Program
    {
        public static void Main()
        {
            string languageFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElsaTec", "language.txt");
            string language = File.Exists(languageFile) ? File.ReadAllText(languageFile) : "none";
            Console.WriteLine("MiviRia Sudoku stand-in running from " + AppDomain.CurrentDomain.BaseDirectory + ", language " + language);
        }
    }
}
