using System.Text;

public static class StringEx
{
    /// <summary>
    /// Spaces out camel-case words: "UpArrow" gives "Up Arrow", "MaxHPBonus" "Max HP Bonus", "Alpha1" "Alpha 1".
    /// </summary>
    public static string CamelToSpace(string text)
    {
        StringBuilder result = new StringBuilder(text.Length + 8);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (i > 0 && text[i - 1] != ' ')
            {
                char prev = text[i - 1];
                bool nextLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
                if ((char.IsUpper(c) && (!char.IsUpper(prev) || nextLower)) || (char.IsDigit(c) && char.IsLower(prev)))
                    result.Append(' ');
            }
            result.Append(c);
        }
        return result.ToString();
    }
}
