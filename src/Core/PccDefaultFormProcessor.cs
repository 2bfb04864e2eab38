using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Core
{
	public class PccDefaultFormProcessor: PccTemplatePlugInBase
	{
		public PccDefaultFormProcessor()
		{}
	}
}
