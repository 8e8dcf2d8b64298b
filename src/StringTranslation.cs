//--------------------------------------------------------------------------------
// Class		: StringTranslation
// Description	: Assigned to a GameObject which has a TextMesh component
//					Will replace the text with a translated version if it exists.
//--------------------------------------------------------------------------------
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Replaces a TextMesh or UI Text with the table entry for Identifier, again each time the language
/// changes.
/// </summary>
public class StringTranslation : MonoBehaviour
{
  [SerializeField] string Identifier;

  private StringTable m_stringTable;

  /// <summary>
  /// Max is never a current language, so the first Update always applies a translation.
  /// </summary>
  private StringTable.Language m_currentLanguage = StringTable.Language.Max;
    
  void Start()
  {
    m_stringTable = GameSystem.Instance.GetStringTable();
  }
  
  void SetTranslationText()
  {
    string translation = GameSystem.Instance.GetStringTable().GetTranslationByIdentifier(Identifier);
    // TextMesh is checked first; if neither component is present nothing is written.
    if(GetComponent<TextMesh>())
    {
      GetComponent<TextMesh>().text = translation;
    }
    else if(GetComponent<UnityEngine.UI.Text>())
    {
      GetComponent<Text>().text = translation;
    }
  }
  void Update()
  {
    if(m_currentLanguage != m_stringTable.GetCurrentLanguage())
    {
      m_currentLanguage = m_stringTable.GetCurrentLanguage();
      SetTranslationText();
    }
  }
}
