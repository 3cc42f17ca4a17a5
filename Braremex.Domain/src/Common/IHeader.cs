namespace Braremex.Domain.Common
{
	/// <summary>
	/// A list row with id, code and title.
	/// </summary>
	public interface IHeader
	{
		int Id { get; set; }
		string Code { get; set; }
		string Title { get; set; }
	}
}
