/*
 * Splits text into rows on CRLF and into cells on tabs, removes one level of surrounding quotes
 * and collapses doubled quotes; TableReader returns the resulting jagged array row by row.
 */
using System;

public class TableReader
{
  protected string[][] _table;


  public int RowCount
  {
    get { return (_table.Length); }
  }


  public string[] GetRow(int row)
  {
    return (_table[row]);
  }
}


public class TabDelimitedTableReader: TableReader
{
  public TabDelimitedTableReader(string txt)
  {
    _ParseTabDelimited(txt);
  }


  private void _ParseTabDelimited(string txt)
  {
    // Only CRLF separates rows; a lone LF stays inside a row's text.
    string[] rows = txt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
    int rowCount = rows.Length;

    _table = new string[rowCount][];

    for(int i = 0; i < rowCount; i++)
    {
      string row = rows[i];
      _table[i] = row.Split('\t');
			
      for(int k = 0; k < _table[i].Length; k++)
      {
        string cell = _table[i][k];
        // Drops the first and last character, so a cell written as "say ""hi""" becomes say ""hi""
        // here and say "hi" after the next line.
        if (cell.StartsWith("\"") && cell.Length > 1)
          cell = cell.Substring(1, cell.Length - 2); // Remove excess escaping

        cell = cell.Replace("\"\"", "\""); // Correct escaping for quotes
				
        _table[i][k] = cell;
				
      }
    }
  }
}
