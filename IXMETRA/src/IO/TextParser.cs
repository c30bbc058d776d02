/*
 * Assembles printable ASCII bytes into lines and, at each LF, sends the line as a message through
 * the Parser base class, reporting every byte as searching, unknown, bad or part of a message.
 * Subclasses change which bytes start or continue a line, how a finished line is validated, and
 * what object and description are sent. Between bytes, the partial line is kept in a StringBuilder
 * together with the arrival time of its first byte.
 */
using System;
using System.Text;

namespace IXMETRA.IO
{
  public class TextParser : Parser
  {
    /// <summary>
    /// Line length limit in characters; the default constructor sets 200, and the builder's
    /// capacity follows it.
    /// </summary>
    private int maxLen;
    private StringBuilder builder;
    private double msStart;

    public TextParser()
    {
      this.maxLen = 200;
      this.builder = new StringBuilder(this.maxLen);
    }

    public TextParser(int _maxLen)
    {
      this.maxLen = _maxLen;
      this.builder = new StringBuilder(this.maxLen);
    }

    protected override void Clear()
    {
      this.builder.Length = 0;
    }

    /// <summary>
    /// CR LF is appended so that the text is completed through the LF branch of Parse and sent as
    /// one message, if it is printable and fits in maxLen.
    /// </summary>
    public void ParseLine(string text)
    {
      Bytes bytes = new Bytes(text + "\r\n");
      this.Parse(bytes);
    }

    public override void Parse(Bytes bytes)
    {
      // The current Timer age serves as the arrival time of this whole batch.
      this.Parse(new TimedInput(Timer.AgeMS, bytes));
    }

    /// <summary>
    /// Bytes outside 32..126 end a line: LF completes it, CR is ignored, and any other byte marks
    /// it bad and resets. A line over maxLen characters is dropped.
    /// </summary>
    public void Parse(TimedInput input)
    {
      Bytes bytes = input.Bytes;
      int length = bytes.Length;
      for (int index = 0; index < length; ++index)
      {
        byte _byte = bytes[index];
        if (this.IsSearching())
        {
          if (this.IsStartByte(_byte))
          {
            // The start time is the arrival age of the first byte, not of the LF.
            this.msStart = input.GetByteAge(index);
            this.builder.Append((char) _byte);
            this.AddUnknown(_byte);
          }
          else
            this.AddSearching(_byte);
        }
        else if (this.IsOKByte(_byte))
        {
          // The check comes before appending, so a line can hold exactly maxLen characters; with
          // 200, the 201st character is marked bad and the line is reset.
          if (this.builder.Length >= this.maxLen)
          {
            this.AddBad(_byte);
            this.Reset();
          }
          else
          {
            this.builder.Append((char) _byte);
            this.AddUnknown(_byte);
          }
        }
        else if (_byte == 13)
          this.AddUnknown(_byte);
        else if (_byte == 10)
        {
          if (this.ValidateText())
          {
            // Message and description are read before Reset clears the builder.
            string messageDesc = this.GetMessageDesc();
            object message = this.GetMessage();
            this.AddMessage(_byte, messageDesc);
            this.SendMessage(message);
          }
          else
            this.AddBad(_byte);
          this.Reset();
        }
        else
        {
          this.AddBad(_byte);
          this.Reset();
        }
      }
      this.Flush();
    }

    public virtual string GetMessageDesc()
    {
      return "Decoded Text";
    }

    public virtual object GetMessage()
    {
      return this.Text;
    }

    public virtual bool IsStartByte(byte _byte)
    {
      return this.IsText(_byte);
    }

    public virtual bool IsOKByte(byte _byte)
    {
      return this.IsText(_byte);
    }

    public virtual bool ValidateText()
    {
      return true;
    }

    public bool IsText(byte _byte)
    {
      // Space (32) through tilde (126); tab and bytes above 126 are not text.
      if (_byte >= 32)
        return _byte <= 126;
      return false;
    }

    public int MaxLen
    {
      get
      {
        return this.maxLen;
      }
      set
      {
        this.SetMaxLen(value);
      }
    }

    /// <summary>
    /// StringBuilder rejects a capacity below its current length, so this throws if a longer
    /// partial line is held.
    /// </summary>
    private void SetMaxLen(int value)
    {
      if (this.maxLen == value)
        return;
      this.maxLen = value;
      this.builder.Capacity = this.maxLen;
    }

    public string Text
    {
      get
      {
        return this.builder.ToString();
      }
    }

    public double StartMS
    {
      get
      {
        return this.msStart;
      }
    }

    /// <summary>
    /// Replaces the collected line, so a subclass can change what Text, and so the default
    /// GetMessage, returns.
    /// </summary>
    protected void ForceText(string text)
    {
      this.builder.Length = 0;
      this.builder.Append(text);
    }

    public class Factory : Parser.Factory
    {
      public Factory()
        : base("Text", "Parses into text lines.")
      {
      }

      public override System.Type GetType()
      {
        return typeof (TextParser);
      }

      public override Parser CreateParser()
      {
        return new TextParser();
      }
    }
  }
}
