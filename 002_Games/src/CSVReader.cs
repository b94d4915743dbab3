using System.Collections.Generic;

/// <summary>
/// Reads the games' CSV level layouts (text assets) into a grid indexed [column, row]; cells missing
/// from a short row are null.
/// </summary>
public static class CSVReader
{
	public static string[,] SplitCsvGrid(string csvText)
	{
		string[] lines = csvText.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
		var rows = new List<string[]>();
		int width = 0;
		foreach (var line in lines)
		{
			var row = line.Split(',');
			rows.Add(row);
			width = System.Math.Max(width, row.Length);
		}

		string[,] grid = new string[width, rows.Count];
		for (int y = 0; y < rows.Count; y++)
		{
			for (int x = 0; x < rows[y].Length; x++)
			{
				grid[x, y] = rows[y][x];
			}
		}
		return grid;
	}
}
