using System.Collections.Generic;
using System.Text;

/// <summary>
/// Reads the games' CSV level layouts (text assets) into a grid indexed [column, row]. A quoted cell
/// may hold commas; cells missing from a short row are null.
/// </summary>
public static class CSVReader
{
	public static string[,] SplitCsvGrid(string csvText)
	{
		string[] lines = csvText.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
		var rows = new List<List<string>>();
		int width = 0;
		foreach (var line in lines)
		{
			var row = SplitCsvLine(line);
			rows.Add(row);
			width = System.Math.Max(width, row.Count);
		}

		string[,] grid = new string[width, rows.Count];
		for (int y = 0; y < rows.Count; y++)
		{
			for (int x = 0; x < rows[y].Count; x++)
			{
				grid[x, y] = rows[y][x];
			}
		}
		return grid;
	}

	private static List<string> SplitCsvLine(string line)
	{
		var cells = new List<string>();
		var cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (c == '"')
			{
				if (quoted && i + 1 < line.Length && line[i + 1] == '"')
				{
					cell.Append('"');
					i++;
				}
				else
				{
					quoted = !quoted;
				}
			}
			else if (c == ',' && !quoted)
			{
				cells.Add(cell.ToString());
				cell.Clear();
			}
			else
			{
				cell.Append(c);
			}
		}
		cells.Add(cell.ToString());
		return cells;
	}
}
