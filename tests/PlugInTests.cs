/*
 * Checks the template plug-ins. A form carrying a b1 value is expected to draw growth chart
 * bitmaps into data/, and DrawnBounds locates what was drawn on them; the default plug-in and one
 * loaded from a DLL are created directly.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Tests
{
	/// <summary>
	/// The pedb growth charts of a form with b1, the default plug-in and a plug-in from a DLL.
	/// </summary>
	public class PlugInTests : IDisposable
	{
		private TestService m_service = new TestService();

		public void Dispose()
		{
			m_service.Dispose();
		}

		/// <summary>
		/// The bounds of what is drawn on a blank (white) chart.
		/// </summary>
		private static Rectangle DrawnBounds(string aBitmap)
		{
			Rectangle bounds = Rectangle.Empty;
			using (Bitmap bitmap = new Bitmap(aBitmap))
			{
				for (int x = 0; x < bitmap.Width; x++)
				{
					for (int y = 0; y < bitmap.Height; y++)
					{
						if (bitmap.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
						{
							// Rectangle.Union with Rectangle.Empty would stretch the bounds to the
							// corner at 0,0, so the first drawn pixel starts a new rectangle
							// instead.
							bounds = bounds.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(bounds, new Rectangle(x, y, 1, 1));
						}
					}
				}
			}
			return bounds;
		}

		[Theory]
		[InlineData("Jane\\12\\x\\Female\\Y\\x~3~~x~6~x|x~12~~x~~x~45", 134, 159, true)]
		[InlineData("Joe\\60\\x\\Male\\\\x~30~~x~12~x|x~60~~x~~x~16", 74, 305, false)]
		public void AFormWithB1DrawsTheGrowthChartsInTheDataFolder(string aB1, int aPointX, int aPointY, bool aCornerIsBlank)
		{
			// The chart GIFs shipped beside the assembly are copied into data/ before the server
			// starts.
			foreach (string chart in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(PccPlusInstallation).Assembly.Location), "data"), "*.gif"))
			{
				File.Copy(chart, Path.Combine(m_service.Folder, "data", Path.GetFileName(chart)));
			}
			m_service.AddPrinter("ready");
			m_service.AddGroup("1", "ready");
			m_service.Write("templates/growth_template.doc", "Chart of «NAME»");
			m_service.Start();

			Assert.Equal("1\r\n0\r\n", m_service.SendForm("TEMPLATE", "growth", "GROUP", "1", "PRINTER", "100", "NAME", "Jo", "b1", aB1));
			Rectangle text = DrawnBounds(Path.Combine(m_service.Folder, "data", "WHGraph.bmp"));
			Assert.False(text.IsEmpty);
			// The Jane row is expected to leave the 41 by 41 top-left corner of WHGraph.bmp blank,
			// and the Joe row to draw in it.
			Assert.Equal(aCornerIsBlank, !text.IntersectsWith(new Rectangle(0, 0, 41, 41)));
			Rectangle point = DrawnBounds(Path.Combine(m_service.Folder, "data", "FOCnBMI.bmp"));
			Assert.False(point.IsEmpty);
			// The point must lie within 5 pixels of the expected spot: for the first row, x 129 to
			// 139 and y 154 to 164.
			Assert.True(new Rectangle(aPointX - 5, aPointY - 5, 11, 11).Contains(point));
		}

		[Fact]
		public void TheDefaultPlugInRequiresPrint()
		{
			Assert.True(m_service.Installation.CreateDefaultTemplatePlugIn().RequiresPrint());
		}

		[Fact]
		public void APlugInIsLoadedFromAnAssemblyFileOrNullWhenThereIsNone()
		{
			string assembly = typeof(PccPlusInstallation).Assembly.Location;
			Assert.NotNull(PccTemplatePlugInBase.FromAssemlyFilePath(assembly, m_service.Installation.Log()));
			// A path to no file is expected to give null rather than throw.
			Assert.Null(PccTemplatePlugInBase.FromAssemlyFilePath(assembly + ".missing", m_service.Installation.Log()));
		}
	}
}
