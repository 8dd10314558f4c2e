// Stands in for the DevExpress.Xpf.Editors event arguments the Bs* lookup editors handle, kept in the
// Editors.Helpers namespace that those editors import.
using System.Windows;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Editors.Helpers;

public class SubstituteDisplayFilterEventArgs(string displayText) : EventArgs
{
    public string DisplayText { get; } = displayText;
    public CriteriaOperator? DisplayFilter { get; set; }
    public bool Handled { get; set; }
}

public delegate void SubstituteDisplayFilterEventHandler(object sender, SubstituteDisplayFilterEventArgs e);

public class ProcessNewValueEventArgs(string displayText) : EventArgs
{
    public string DisplayText { get; } = displayText;
    public bool Handled { get; set; }
    public bool PostponedValidation { get; set; }
}

public delegate void ProcessNewValueEventHandler(DependencyObject sender, ProcessNewValueEventArgs e);

public class CustomDisplayTextEventArgs(string displayText) : EventArgs
{
    public string DisplayText { get; set; } = displayText;
    /// <summary>
    /// Never read in this stub, which shows DisplayText either way; DevExpress uses a changed
    /// DisplayText only when Handled is true.
    /// </summary>
    public bool Handled { get; set; }
}

public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
