/*
 * Collects log entries in memory as text, framing each Info or Error call between dashed lines;
 * nothing is written anywhere until Print returns the whole buffer.
 */
using System.Text;

namespace BRIGHT.Installer.Services;

public class Logger : ILogger
{
    private readonly StringBuilder _sb = new();

    public void Info(string message)
    {
        HorizontalLine();
        Write(message, "INFO");
        _sb.AppendLine();
        HorizontalLine();
    }

    public void Info(List<string> messages)
    {
        HorizontalLine();
        foreach (var message in messages)
        {
            Write(message, "INFO");
            _sb.AppendLine();
        }
        HorizontalLine();
    }

    public void Error(string message, Exception ex)
    {
        HorizontalLine();
        WriteError(message, "ERROR", ex);
        _sb.AppendLine();
        HorizontalLine();
    }

    private void Write(string message, string level)
    {
        // Each entry reads timestamp | level | message, with DateTime.Now in the current culture's
        // default format.
        _sb.Append(DateTime.Now);
        Separator();
        _sb.Append(level);
        Separator();
        _sb.Append(message);
    }

    private void WriteError(string message, string level, Exception ex)
    {
        Write(message, level);
        Separator();
        // An error entry adds the exception message after the separator, then the full exception
        // text on the following lines.
        _sb.AppendLine(ex.Message);
        _sb.Append(ex.ToString());
    }

    public string Print() => _sb.ToString();

    private void HorizontalLine() => _sb.AppendLine("----------");

    private void Separator() => _sb.Append(" | ");
}
