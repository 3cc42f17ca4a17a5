/*
 * Requires a readable and writable string Code from any document type implementation.
 */
namespace Braremex.Domain.Common
{
	public interface IDocumentType
	{
		string Code { get; set; }
	}
}
