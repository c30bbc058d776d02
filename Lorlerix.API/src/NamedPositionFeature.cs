/*
 * Abstract base that fixes a feature's TypeID and Description at construction and passes the
 * wrapped value on to PositionFeature.
 */
namespace Lorlerix.API
{
	/// <summary>
	/// A named position.
	/// </summary>
	public abstract class NamedPositionFeature<T> : PositionFeature<T>
	{	
		#region Data Fields
		private int ident;
		private string desc;
		#endregion

		#region IPosition Members
		/// <summary>
		/// Both return the values stored by the constructor, which nothing here changes afterwards.
		/// </summary>
		public override int TypeID { get { return ident; } }
		public override string Description { get { return desc; } }
		#endregion

		#region Constructors
		public NamedPositionFeature(int _ident, string _desc, T t) : base(t)
		{
			ident = _ident;
			desc = _desc;
		}
		#endregion
	}
}
