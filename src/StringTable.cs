/*
 * Holds the game's text for one locale as a list indexed by line number, loaded from a UTF-16
 * file; any lookup outside the list gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CaveIn
{
   public class StringTable
   {
      public const int MENU_BACK = 9;
      public const int MENU_OK = 10;

      public enum eLocale
      {
         English,
         Spanish,
         French,
         Italian,
         German,
         Russian,
         
         Unknown=-1
      }

      List<string> m_szStrings = new List<string>();

      public void LoadStrings(string path, StringTable.eLocale locale)
      {
         m_szStrings.Clear();

         //  filename will be <path> + <language> + ".csv"
         string szLocale = GetLocaleString(locale);
         // Example: a path of Strings\ with Spanish gives Strings/Spanish.csv, because backslashes
         // become forward slashes.
         string szFilename = (path + szLocale + ".csv").Replace('\\', '/');

         // A missing file leaves the table empty, so every lookup returns an empty string.
         if (!File.Exists(szFilename))
         {
            return;
         }
         StreamReader sr = new StreamReader(szFilename, Encoding.Unicode);

         string line;
         while ((line = sr.ReadLine()) != null)
         {
            // Curly quotes are made straight so that Trim can strip the quotes wrapping each line.
            line = line.Replace('“', '"');
            line = line.Replace('”', '"');
            m_szStrings.Add(line.Trim('"'));
         }
         sr.Close();
      }

      public string this[int i]
      {
         get
         {
            if (i<0 || i>=m_szStrings.Count)
               return "";
            return m_szStrings[i];
         }
      }

      public string Get(int i)
      {
         if (i<0 || i>=m_szStrings.Count)
            return "";
         return m_szStrings[i];
      }

      private string GetLocaleString(StringTable.eLocale locale)
      {
         switch (locale)
         {
            case StringTable.eLocale.English:
               return "English";
            case StringTable.eLocale.Spanish:
               return "Spanish";
            case StringTable.eLocale.French:
               return "French";
            case StringTable.eLocale.Italian:
               return "Italian";
            case StringTable.eLocale.German:
               return "German";
         }
         // Russian, Unknown and any other unmatched value fall back to English.
         return "English";
      }
   }

}
