namespace Braremex.Domain.Common
{
	/// <summary>
	/// Defines properties / members that an updateable core database oriented type should implement.
	/// </summary>
	public interface IUpdateableEntity
	{
		/// <summary>
		/// Gets the elements of the primary key this instance represents.
		/// </summary>
		object[] Key { get; }
	}
}
