/*
 * Turns each completed line from the inherited TextParser into a Data object split on commas,
 * labelled "CSV Text". The nested Factory makes a new parser for each request under the name
 * "CSV".
 */
namespace IXMETRA.IO
{
  public class CSVParser : TextParser
  {
    public CSVParser()
    {
    }

    public override string GetMessageDesc()
    {
      return "CSV Text";
    }

    /// <summary>
    /// Split keeps empty fields, so "a,,b" gives three items and an empty line gives one empty
    /// item.
    /// </summary>
    public override object GetMessage()
    {
      return new CSVParser.Data(this.Text);
    }

    public class Factory : Parser.Factory
    {
      public Factory()
        : base("CSV", "Parses comma separated variables.")
      {
      }

      /// <summary>
      /// Returns the type of parser this factory makes, not the factory's own type.
      /// </summary>
      public override System.Type GetType()
      {
        return typeof (CSVParser);
      }

      public override Parser CreateParser()
      {
        return new CSVParser();
      }
    }

    public class Data
    {
      private string[] items;

      public Data(string text)
      {
        // A line with no comma gives one item holding the whole line, e.g. "12.5" gives Count 1.
        this.items = text.Split(new char[1]{ ',' });
      }

      public int Count
      {
        get
        {
          return this.items.Length;
        }
      }

      public string this[int i]
      {
        get
        {
          return this.items[i];
        }
      }
    }
  }
}
