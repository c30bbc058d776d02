/*
 * Holds a header prefix of one, two or three fields. The prefix is used to test incoming telegrams
 * and to build new telegrams that begin with it.
 */
namespace IXMETRA.IO
{
	public struct TelegramFilter
	{
		public TelegramFilter(int one)
		{
			length = 0;
			header = new Telegram.Header();
			Set(one);
		}

		public TelegramFilter(int one, int two)
		{
			length = 0;
			header = new Telegram.Header();
			Set(one, two);
		}
		public TelegramFilter(int one, int two, int three)
		{
			length = 0;
			header = new Telegram.Header();
			Set(one, two, three);
		}

		public void Set(int one) { length = 1; header.Set(one); }
		public void Set(int one, int two) { length = 2; header.Set(one, two); }
		public void Set(int one, int two, int three) { length = 3; header.Set(one, two, three); }

		/// <summary>
		/// length says how many leading fields must match. A default-constructed filter has length
		/// 0 and matches nothing.
		/// </summary>
		public bool Matches(Telegram telegram)
		{
			switch (length) {
				case 1: return telegram.Head.one == header.one;
				
				case 2: return telegram.Head.one == header.one &&
									telegram.Head.two == header.two;

				case 3: return telegram.Head.IsTheSameAs(header);

				default: return false;
			}
		}

		public Telegram Create() { return new Telegram(header.one, header.two, header.three); }
		/// <summary>
		/// The arguments fill the header fields after the stored prefix, so a one-field filter for
		/// 5 gives Create(7) = 5.7.0. A prefix that leaves no room for the arguments gives null.
		/// </summary>
		public Telegram Create(int alpha) {
			switch (length) {
				case 1: return new Telegram(header.one, alpha);
				case 2: return new Telegram(header.one, header.two, alpha);
				default: return null;
			}
		}

		public Telegram Create(int alpha, int beta) {
			switch (length) {
				case 1: return new Telegram(header.one, alpha, beta);
				default: return null;
			}
		}

		public int OneID { get { return header.one; } }
		public int TwoID { get { return header.two; } }
		public int ThreeID { get { return header.three; } }

		private int length;
		private Telegram.Header header;
	}
}
