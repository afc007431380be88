// Stand-in for the CAD host's SDK: an indented text log (Rhino.FileIO.TextLog).
using System.Text;

namespace Rhino.FileIO
{
    public class TextLog
    {
        readonly StringBuilder m_text = new StringBuilder();
        int m_depth;
        public int IndentSize { get; set; } = 0;
        public void PushIndent() => m_depth++;
        public void PopIndent() { if (m_depth > 0) m_depth--; }
        public void Print(string text)
        {
            // Each piece is a line; text that already ends in a newline adds no other.
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length - (text.EndsWith("\n") ? 1 : 0); i++)
            {
                var line = lines[i].TrimEnd('\r');
                m_text.Append(line.Length > 0 ? new string(' ', m_depth * IndentSize) : "").Append(line).Append('\n');
            }
        }
        public override string ToString() => m_text.ToString();
    }
}
