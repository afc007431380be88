// Stand-in for the file explorer: prints what it was asked to show ("/select, <file>" shows the
// file's folder with the file selected) and whether that exists.
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        var text = string.Join(" ", args);
        bool select = text.StartsWith("/select,");
        var path = (select ? text.Substring("/select,".Length) : text).Trim().Trim('"');
        bool exists = select ? File.Exists(path) : Directory.Exists(path);
        Console.WriteLine(select ? $"Explorer: /select, \"{path}\"{(exists ? "" : " (not found)")}" : $"Explorer: \"{path}\"{(exists ? "" : " (not found)")}");
        return exists ? 0 : 1;
    }
}
