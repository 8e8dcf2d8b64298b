//--------------------------------------------------------------------------------
// Class		: StringTable
// Description	: Handles the translation of text throught the whole of the game by using a csv file as its source.
//--------------------------------------------------------------------------------
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Loads tab-separated string tables from Resources into one list and returns the current
/// language's cell for a row's identifier.
/// </summary>
public class StringTable : MonoBehaviour
{
  struct StringTableEntry {
    public string identifier;
    public string usage;
    public string direction;
    public string[] translation;  // Indexable with Language enums.
  };

  public enum Language
  {
    UK,
    French,
    Italian,
    German,
    Spanish,
    Chinese,
    Russian,
    Max
  }

  [SerializeField] private int MaxStringColumns = 8;

  private List<StringTableEntry> m_stringTableData = new List<StringTableEntry>();

  private Language m_currentLanguage = Language.UK;

  /// <summary>
  /// Cursor into m_stringArray, shared by GetNextString and MoveToNextLine while a file is parsed.
  /// </summary>
  private int m_localIndex = 0;
  private string[] m_stringArray;

  public void LoadStringTable(string filename)
  {
    TextAsset stringTableTextAsset = (TextAsset)Resources.Load(filename);
    if (stringTableTextAsset == null)
    {
      return;
    }

    // Only the cursor is reset; entries from earlier loads stay in the list, so each load appends.
    m_localIndex = 0;

    // Subst out \r for the end of strings. Makes parsing a little easier when pulling out cells.
    string stringTableString = stringTableTextAsset.text.Replace("\r", "\t");
    stringTableString = stringTableString.Replace("\"", string.Empty);
    // Quotes are stripped, and a tab after each newline puts the next row in a new cell. For a row
    // ending "a\tb\r\n" the split gives "a", "b", "\n", then the next row's first cell.
    stringTableString = stringTableString.Replace("\n", "\n\t");
    m_stringArray = stringTableString.Split("\t"[0]);

    do
    {
      StringTableEntry entry;
      entry = new StringTableEntry();
      entry.translation = new string[(int)Language.Max];

      string temp = GetNextString();
      // A row whose first cell is empty, such as a blank line, is skipped whole.
      if (temp == string.Empty)
      {
        MoveToNextLine();
        continue;
      }
      else
      {
        entry.identifier = temp;
      }

      // Each row is read as identifier, usage, direction, then seven translations in Language
      // order.
      entry.usage = GetNextString();
      entry.direction = GetNextString();
      entry.translation[(int)Language.UK] = GetNextString();
      entry.translation[(int)Language.French] = GetNextString();
      entry.translation[(int)Language.Italian] = GetNextString();
      entry.translation[(int)Language.German] = GetNextString();
      entry.translation[(int)Language.Spanish] = GetNextString();
      entry.translation[(int)Language.Chinese] = GetNextString();
      entry.translation[(int)Language.Russian] = GetNextString();

      MoveToNextLine();

      // Add the row to the list.
      m_stringTableData.Add(entry);
    } while(m_localIndex < m_stringArray.Length);
  }

  private string GetNextString()
  {
    string temp = m_stringArray[m_localIndex++];

    return temp;
  }

  private void MoveToNextLine()
  {
    // A row whose last cell read held the newline has already ended.
    if (m_localIndex > 0 && m_stringArray[m_localIndex - 1].Contains("\n"))
    {
      return;
    }

    // Otherwise cells are consumed up to and including the one holding the newline, or to the end
    // of the array.
    while (m_localIndex < m_stringArray.Length)
    {
      if (m_stringArray[m_localIndex++].Contains("\n"))
      {
        break;
      }
    }
 }

  public void SetCurrentLanguage(Language languageToSet)
  {
    m_currentLanguage = languageToSet;
  }

  public Language GetCurrentLanguage()
  {
    return m_currentLanguage;
  }

  public string GetTranslationByIdentifier(string identifer)
  {
	  // Spaces are removed from the requested identifier only; stored identifiers are compared
	  // exactly as loaded.
	  identifer = identifer.Replace(" ", string.Empty);

	  StringTableEntry entry;
    entry = new StringTableEntry();

    if (FindEntryByIdentifer(identifer, ref entry))
    {
      return entry.translation[(int)m_currentLanguage];
    }

    // Returned when no row matches, so a missing key shows up as this text.
    return "STR_UNKNOWN";
  }

  private bool FindEntryByIdentifer(string identifier, ref StringTableEntry entryToReturn)
  {
    for (int i = 0; i < m_stringTableData.Count; ++i)
    {
      // The first matching row wins, so an identifier present in both files resolves to the file
      // loaded first in Start.
      if (m_stringTableData[i].identifier == identifier)
      {
        entryToReturn = m_stringTableData[i];
        return true;
      }
    }
    return false;
  }

  void Start()
  {
    LoadStringTable("VR_Karts_VO");
    LoadStringTable("VR_Karts_Stringtable");
  }
  void Update()
  {
  }
}
