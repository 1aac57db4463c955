using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Takes the system's language and reads its strings from StreamingAssets/Language/(language).json.
/// </summary>
public class LanguageManager
{
    private static readonly LanguageManager instance = new LanguageManager();

    private string language;

    private Dictionary<string, string> stringDic = new Dictionary<string, string>();

    public static LanguageManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// system language, e.g. "en"
    /// </summary>
    public string GetLanguage()
    {
        language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return language;
    }

    /// <summary>
    /// parse the language file; a missing one is logged
    /// </summary>
    public void Parse()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "Language", language + ".json");
        if (!File.Exists(path))
        {
            PiLog.i(this, "no language file: " + path);
            return;
        }
        stringDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
    }
}
