namespace Valtanix {
	/// <summary>
	/// Pool contract; Count is Active plus Inactive, and MaximumInactiveElements caps how many
	/// released elements are kept.
	/// </summary>
	public interface IObjectPool<T> {

		int		Count		{ get; }
		int		Active		{ get; }
		int		Inactive	{ get; }

		uint	MaximumInactiveElements { get; set; }

		T		Get();
		void	Release( T element );
		void	Clear();

		// Will create `size` amount of T's and allocated them to the Inactive Pool
		void	Populate( uint size );
	}
}
