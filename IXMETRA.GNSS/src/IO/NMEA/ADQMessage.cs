/*
 * Models a message carrying one integer value, marked as either a request or a response and tagged
 * with a talker. CreateTelegram writes the marker (Q or S) as item 0 and the value as item 1, and
 * the nested Builder reads the same two items back. Equality compares talker, validity, request
 * flag and value, and the hash uses talker and value, so equal messages hash alike.
 */
using System;


namespace IXMETRA.IO.NMEA
{
   public class ADQMessage : IMessage
   {
      // static members
      public static string Name = "ADQ";

      // contructor
      public ADQMessage()
      {
         this.Reset();
      }

      /// <summary>
      /// Copies through the public properties, giving an independent message with the same talker,
      /// flags and value.
      /// </summary>
      public ADQMessage(ADQMessage message)
      {
         this.Talker = message.Talker;
         this.isValid = message.IsValid;
         this.isRequest = message.IsRequest;
         this.value = message.Value;
      }

      static public bool operator == (ADQMessage msg1, ADQMessage msg2)
      { 
         // The reference check first covers the both-null and same-instance cases before any
         // member is read.
         if (Object.ReferenceEquals(msg1, msg2))
            return true;

         if (Object.ReferenceEquals(msg1, null) || Object.ReferenceEquals(msg2, null))
            return false;

         if (msg1.Talker != msg2.Talker)
            return false;

         if (msg1.IsValid != msg2.IsValid)
            return false;

         if (msg1.IsRequest != msg2.IsRequest)
            return false;

         if (msg1.Value != msg2.Value)
            return false;

         return true;
      }

      static public bool operator != (ADQMessage msg1, ADQMessage msg2)
      {
         if (Object.ReferenceEquals(msg1, msg2)) 
            return false;

         if (Object.ReferenceEquals(msg1, null) || Object.ReferenceEquals(msg2, null))
            return true;

         if (msg1.Talker != msg2.Talker)
            return true;

         if (msg1.IsValid != msg2.IsValid)
            return true;

         if (msg1.IsRequest != msg2.IsRequest)
            return true;

         if (msg1.Value != msg2.Value)
            return true;

         return false;
      }

      public override bool Equals(object obj)
      {
         if (Object.ReferenceEquals(obj, this))
            return true;

         ADQMessage message = obj as ADQMessage;

         if (Object.ReferenceEquals(message, null))
            return false;

         return message == this;
      }

      public override int GetHashCode()
      {
         // Only talker and value feed the hash, so messages that differ only in their flags share
         // a hash but are still told apart by ==.
         return talker.GetHashCode() ^ value.GetHashCode();
      }

      public ADQMessage Clone()
      {
         return new ADQMessage(this);
      }

      public void Reset()
      {
         this.Talker = String.Empty;
         this.value = 0;
         this.isValid = false;
         this.isRequest = false;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }

      public int Value
      {
         get { return this.value; }
         set { this.value = value; }
      }

      public void SetRequest(int value)
      {
         this.value = value;
         this.isRequest = true;
         this.isValid = true;
      }

      public void SetResponse(int value)
      {
         this.value = value;
         this.isRequest = false;
         this.isValid = true;
      }

      public bool IsRequest
      {
         get { return this.isRequest; }
      }

      public bool IsValid
      {
         get { return this.isValid; }
      }

      public virtual string Type
      {
         get { return ADQMessage.Name; }
      }

      public virtual Telegram CreateTelegram()
      {
         Telegram telegram = new Telegram(this.Type, this.Talker, String.Empty);

         // Any message not set as a request, including a reset one, is written as a response; a
         // reset message gives items S and 0.
         string text = this.isRequest ? "Q" : "S";
         telegram.AddItem(text);
         telegram.AddItem(this.value.ToString());

         return telegram;
      }

      private string talker;
      private bool isValid;
      private bool isRequest;
      private int value;

      public class Builder : IMessageBuilder
      {
         public Builder()
         {
            // The builder owns one working message that each Construct call refills and then
            // clones, so returned messages share no state with it or with each other.
            this.message = new ADQMessage();
            this.Reset();
         }

         public IMessage Reset()
         {
            message.Reset();
            // Returns null so that callers can write return this.Reset() to clear the working
            // message and report failure in one step.
            return null;
         }

         public virtual bool Accepts(string type)
         {
            // Type matching ignores case, so adq is accepted.
            return String.Compare(type, ADQMessage.Name, true) == 0;
         }

         public virtual IMessage Construct(Telegram telegram)
         {
            try
            {
               message.Reset();
               message.Talker = telegram.Talker;

               // Item 1 must parse as an integer and item 0 must be present; items Q and 5 give a
               // request with value 5, while Q with a non-numeric item 1 yields null.
               if (telegram.OKForInteger(1))
               {
                  int value = telegram.GetInteger(1);
                  if (telegram.OKForText(0))
                  {
                     string text = telegram.GetText(0);
                     // The marker comparison is case-sensitive, so a lower-case q or s is rejected
                     // with null.
                     if (text == "Q")
                     {
                        message.SetRequest(value);
                     }
                     else if (text == "S")
                     {
                        message.SetResponse(value);
                     }
                     else
                        return this.Reset();

                     return message.Clone();
                  }
               }
            }
            catch (Exception)
            { }

            // Reached when either item check fails or an exception is swallowed, so the result is
            // null.
            return this.Reset();
         }

         ADQMessage message;
      }
   }
}
