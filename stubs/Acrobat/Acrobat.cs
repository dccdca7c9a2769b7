// Stand-in for Adobe Acrobat's COM interop: Acrobat is a PDF renderer that this machine lacks, so
// only the members that DBEntry.GetThumbnail calls are here, and Open says it cannot open the document.
namespace Acrobat
{
	public interface CAcroApp
	{
		bool Hide();
		bool Exit();
	}

	public class AcroAppClass : CAcroApp
	{
		public bool Hide() { return true; }
		public bool Exit() { return true; }
	}

	public interface CAcroPDDoc
	{
		bool Open(string fullPath);
		object AcquirePage(int pageNum);
		bool Close();
	}

	public class AcroPDDocClass : CAcroPDDoc
	{
		/// <summary>No renderer here: no document can be opened.</summary>
		public bool Open(string fullPath) { return false; }
		public object AcquirePage(int pageNum) { return null; }
		public bool Close() { return true; }
	}

	public interface CAcroPDPage
	{
		object GetSize();
		bool CopyToClipboard(CAcroRect rect, short offsetX, short offsetY, short zoom);
	}

	public interface CAcroPoint
	{
		short x { get; set; }
		short y { get; set; }
	}

	public interface CAcroRect
	{
		short Left { get; set; }
		short right { get; set; }
		short Top { get; set; }
		short bottom { get; set; }
	}

	public class AcroRectClass : CAcroRect
	{
		public short Left { get; set; }
		public short right { get; set; }
		public short Top { get; set; }
		public short bottom { get; set; }
	}
}
