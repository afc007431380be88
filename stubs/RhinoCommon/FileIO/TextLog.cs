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
            foreach (var line in text.Split('\n'))
                m_text.Append(new string(' ', m_depth * IndentSize)).Append(line.TrimEnd('\r')).Append('\n');
        }
        public override string ToString() => m_text.ToString();
    }
}
