// Stands in for DevExpress.Data.Filtering.CriteriaOperator: reads the "F(Field,'text') or ..." lists
// of Contains and StartsWith calls that the Bs* editors build, and tests items against them.
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering;

public class CriteriaOperator
{
    private readonly List<(string Function, string Field, string Value)> _terms;

    private CriteriaOperator(List<(string, string, string)> terms) => _terms = terms;

    /// <summary>
    /// Each call is one alternative; '' inside a literal is one quote. No calls gives null (no filter).
    /// </summary>
    public static CriteriaOperator? Parse(string criteria)
    {
        var terms = Regex.Matches(criteria, @"(\w+)\(\s*\[?(\w*)\]?\s*,\s*'((?:[^']|'')*)'\s*\)")
            .Select(m => (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value.Replace("''", "'")))
            .ToList();
        return terms.Count == 0 ? null : new CriteriaOperator(terms);
    }

    /// <summary>
    /// Case-insensitive; an empty field name means the item's own text.
    /// </summary>
    public bool Fit(object item) => _terms.Any(t =>
    {
        string text = (t.Field.Length == 0 ? item : item.GetType().GetProperty(t.Field)?.GetValue(item))?.ToString() ?? string.Empty;
        return t.Function.Equals("Contains", StringComparison.OrdinalIgnoreCase)
            ? text.Contains(t.Value, StringComparison.OrdinalIgnoreCase)
            : text.StartsWith(t.Value, StringComparison.OrdinalIgnoreCase);
    });
}
