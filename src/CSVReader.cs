/*
 * Loads a CSV resource through Godot's FileAccess one row at a time. ReadFile drops the header
 * line, splits each later line with the overridable SplitLine, and passes every row that has a
 * non-blank cell to the subclass's ReadLine. Subclasses fill their own stores from ReadLine, and
 * the Read extension returns the subclass type so calls can be chained.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Godot;

public abstract class CSVReader
{
    /// <summary>
    /// A blank line splits into one empty cell and ",," splits into three, so both rows are
    /// rejected here.
    /// </summary>
    private bool IsValidLine(string[] line)
    {
        if (line.Length == 0)
            return false;

        return line.Any(part => !string.IsNullOrWhiteSpace(part) && !string.IsNullOrEmpty(part));
    }

    internal CSVReader ReadFile(string path)
    {
        var watch = Stopwatch.StartNew();
        if (!FileAccess.FileExists(path))
        {
            GD.PrintErr($"File not found: " + path);
            return this;
        }

        // An exception from any row ends reading for the rest of the file, but rows already passed
        // to ReadLine stay stored.
        try
        {
            using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
            var isFirstLine = true;

            while (!file.EofReached())
            {
                var line = file.GetLine();
                var splitLine = SplitLine(line);
                
                if (isFirstLine)
                {
                    isFirstLine = false;
                    continue;
                }

                if (IsValidLine(splitLine))
                {
                    ReadLine(splitLine);
                }
            }
        }
        catch (Exception e)
        {
            GD.PrintErr($"Error reading file: {e}");
        }

        GD.Print($"Read '{path}' (took: {watch.ElapsedMilliseconds}ms)");
        return this;
    }

    protected abstract void ReadLine(string[] line);
    protected abstract void Initialize();

    protected virtual string[] SplitLine(string line)
    {
        return line.Split(',');
    }
}

public static class CSVReaderExtensions
{
    // Typed like the repository it is called on, so a chained Read can be assigned to it.
    public static T Read<T>(this T reader, string path) where T : CSVReader => (T)reader.ReadFile(path);
}
