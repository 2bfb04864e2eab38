/*
 * Draws a patient's growth readings onto chart images and saves them as two bitmaps in a data
 * folder. MergeSetup first deletes the old output files, reads merge field b1, splits it on
 * backslashes and hands the pieces to DrawGraphs; any failure deletes the outputs again and
 * rethrows as a plug-in error. DrawGraphs picks charts by age and gender, plots each
 * tilde-separated point, and writes FOCnBMI.bmp and WHGraph.bmp. FormSetup has to run before
 * MergeSetup, because it sets both the template used for logging and the folder that charts are
 * read from and written to.
 */
using System;
using System.Drawing;
using System.IO;
using log4net;
using GalvoZa.PccPlus.Core;
using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Extensions
{
	public class Pedb: PccTemplatePlugInBase, PccTemplatePlugIn
	{
		/// <summary>
		/// Folder for chart images and output bitmaps. FormSetup replaces this default with the
		/// installation's data folder.
		/// </summary>
		private string imagePath = @"C:\Program Files\CALDERIX\CALDERIX Forms Print Service\Data";

		public Pedb()
		{}
		
		/// <summary>
		/// A twip is 1/1440 inch, so at 96 dpi, 2600 twips gives 96 * 2600 / 1440 ≈ 173.3 pixels.
		/// </summary>
		protected float ConvertHoriztontalTwipsToPixels(Image anImage, float twips)
		{
			return anImage.HorizontalResolution * twips/ 1440f;
		}
		
		protected float ConvertVerticalTwipsToPixels(Image anImage, float twips)
		{
			return anImage.VerticalResolution * twips/ 1440f;
		}
		
		/// <summary>
		/// DrawEllipse takes the bounding square, so a radius of 3 at (100, 50) covers x 97 to 103
		/// and y 47 to 53.
		/// </summary>
		protected void DrawCircle(Graphics aGraphics, Pen aPen, float xCenter, float yCenter, float radius)
		{
			aGraphics.DrawEllipse(aPen, 
				xCenter - radius, yCenter - radius, 
				radius * 2, radius * 2);
		}
		
		/// <summary>
		/// Deletes the named file in the image folder if it is there, so an output from an earlier
		/// merge is not left in place.
		/// </summary>
		public void CleanBmpFile(string aString)
      	{
         	string fileName = Path.Combine(imagePath, aString);
     		
         	if (System.IO.File.Exists(fileName))
         	{
            	System.IO.File.Delete(fileName);
         	}
      	}
      	
		public void MergeSetup(PccPlusMailMerge aMerge)
		{
		  	try
			{
      			// The outputs are removed before drawing so that only this merge's charts can be
      			// present afterwards.
      			CleanBmpFile("FOCnBMI.bmp");
	         	CleanBmpFile("WHGraph.bmp");
				
				// The pieces of b1 are: name at 0, age in months at 1, gender at 3, a value at 4
				// whose emptiness decides head circumference plotting, and a pipe-separated list
				// of points at 5.
				string pedbMergeData = aMerge.MergeData().GetCaseInsensitive("b1");
				string[] rawData = RpmsString.BackslashPeices(pedbMergeData);
				
				DrawGraphs(rawData);
			}
			catch (Exception exc)
			{
      			// Removing partial outputs before rethrowing keeps a failed run from leaving a
      			// chart in the folder.
      			CleanBmpFile("FOCnBMI.bmp");
	         	CleanBmpFile("WHGraph.bmp");
				throw new PccPlusPrintServiceException(exc.ToString(), (int) PccPlusResponseCodes.PlugInError);
			}
		}
	 	
		private void DrawGraphs(string[] rawData)
		{
			// get raw data variable
			string ptName = rawData[0];
			
			// Age picks the chart set. At 35 months or less, weight-for-height charts are used,
			// plus head circumference charts up to 18 months; older ages use the 2-to-20 and BMI
			// charts. Gender must equal "Male" or "Female" exactly, otherwise nograph.gif is used.
			float ageInMonths = float.Parse(rawData[1]);
			string ptGender = rawData[3];
			bool isMale = ptGender.Equals("Male");
			bool isFemale = ptGender.Equals("Female");
			string noClinicalGraph = "nograph.gif";
			string graphFileWTHT="nograph.gif";
			string graphFileFOCBMI="nograph.gif";
		
		
			// determine which GIF to load
			if (ageInMonths <= 35)
			{
				if (isFemale) { graphFileWTHT = "GirlsWHfinal.gif";}
				else if (isMale) { graphFileWTHT = "BoysWHfinal.gif";}
				else {graphFileWTHT = noClinicalGraph;}
				
				bool hasFrontalOccipitalGraph = false;	
				// HC for 0-18 mos
				if (ageInMonths <= 18)
				{
					// Head circumference is plotted only when piece 4 is non-empty. The content of
					// that piece is not read otherwise.
					hasFrontalOccipitalGraph = rawData[4].Length > 0;
					if (isFemale) { graphFileFOCBMI = "GirlsFOCfinal.gif";}
					else if (isMale) { graphFileFOCBMI = "BoysFOCfinal.gif";}
					else {graphFileFOCBMI = noClinicalGraph;}
				}				
				else
				{
					hasFrontalOccipitalGraph = false;
					graphFileFOCBMI = noClinicalGraph;
				}
				
				
				// LoadGifImage copies each chart into a fresh 24-bit bitmap, which makes the image
				// one that a Graphics can draw on.
				Image graphFOC = LoadGifImage(Path.Combine(imagePath, graphFileFOCBMI));
				Graphics gFOC = System.Drawing.Graphics.FromImage(graphFOC);
				Image graphWH = LoadGifImage(Path.Combine(imagePath, graphFileWTHT));
				Graphics gWH = System.Drawing.Graphics.FromImage(graphWH);
				
				// create field
				Font font = new Font("tahoma", 10, FontStyle.Bold);
				Brush brush = Brushes.Black;
				Pen pen = new Pen(brush, 1);
				
				// write patient name on graph
				gWH.DrawString("Name: " + ptName,
					font,
					brush,
					ConvertHoriztontalTwipsToPixels(graphWH,2600),ConvertVerticalTwipsToPixels(graphWH,7500));
				// write date on graph	
				gWH.DrawString("Date: " + DateTime.Now.ToShortDateString(),
					font,
					brush,
					ConvertHoriztontalTwipsToPixels(graphWH,2800),ConvertVerticalTwipsToPixels(graphWH,7750));
					
				// start writing data points  
				string[] graphData;
				
				// Each point is tilde-separated, with age in months at 1, height at 2, weight at 4
				// and an optional head circumference at 6.
				graphData = RpmsString.PipePeices(rawData[5]);
				
				try
				{
					// for each data point
					foreach (string dataPoint in graphData)
					{
						// try to graph data
						string[] pointData = RpmsString.TildaPeices(dataPoint);										
						
						// Points with fewer than six pieces are skipped silently; this also drops
						// the empty piece left by a trailing pipe.
						if (pointData.Length >= 6)
						{
							float age = float.Parse(pointData[1]);
							string height = pointData[2];
							string weight = pointData[4];
							string HC = (pointData.Length > 6) ? pointData[6] : "";
							
							// Age maps linearly to x: age 12 gives 44 + 12 * 8.95 = 151.4 pixels.
							float xCoordinate = 44 + age * 8.95f;
							if (height.Length > 0)
							{
								float theHeight = float.Parse(height);
								// For example, height 20 gives y = 569 - 20 * 25.3725 = 61.55.
								float yCoordinate = 569 - theHeight * 25.3725f;
								pen.Width = 2;
								DrawCircle(gWH, pen, xCoordinate, yCoordinate, 3);
							}
							if (weight.Length > 0)
							{
								float theWeight = float.Parse(weight);
								// For example, weight 10 gives y = 544 - 10 * 5.06 = 493.4.
								float yCoordinate = 544 - theWeight * 5.06f;
								pen.Width = 2;
								DrawCircle(gWH, pen, xCoordinate, yCoordinate, 3);
								
								pen.Width = 1;
								// A short diagonal through the circle marks a weight point apart
								// from the height points, which share the same image.
								gWH.DrawLine(pen,xCoordinate + 4,yCoordinate + 4,xCoordinate - 6,yCoordinate - 6); 
							}
							
							//FOC,BMI but only before 18mo
							if (hasFrontalOccipitalGraph && HC.Length > 0)	 
							{
								float theHC = float.Parse(HC);
								// For example, age 6 and head circumference 40 give x = 41 + 6 *
								// 7.75 = 87.5 and y = 825 - 40 * 14.79 = 233.4.
								float xCoordinateFOCBMI = 41 + age * 7.75f;
								float yCoordinateFOCBMI = 825 - theHC * 14.79f;
								pen.Brush = Brushes.Black;
								DrawCircle(gFOC, pen, xCoordinateFOCBMI, yCoordinateFOCBMI, 3);
							}
							
						}
					}
				}
				catch (Exception exc)
				{
					// On any parse or drawing failure, both charts are reloaded blank and every
					// point already drawn is discarded, so no partial plot is saved.
					graphFOC = LoadGifImage(Path.Combine(imagePath, graphFileFOCBMI));
					gFOC = Graphics.FromImage(graphFOC);
					graphWH = LoadGifImage(Path.Combine(imagePath, graphFileWTHT));
					gWH = Graphics.FromImage(graphWH);

					Template().Installation().Log().Debug("Unable to generate graphs, defaulting to blank graphs", exc);
				}
				// end writing data points

				graphFOC.Save(Path.Combine(imagePath, "FOCnBMI.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
				graphWH.Save(Path.Combine(imagePath, "WHGraph.bmp"));			

			}
			else
			{
				if (isFemale) 
				{ 
					graphFileWTHT = "GirlsWL2to20Final.gif";
					graphFileFOCBMI = "GirlsBMIfinal.gif";
				}
				else if (isMale) 
				{ 
					graphFileWTHT = "BoysWL2to20Final.gif";
					graphFileFOCBMI = "BoysBMIfinal.gif";
				}
				else 
				{
					graphFileWTHT = noClinicalGraph;
					graphFileFOCBMI = noClinicalGraph;
				}
				
				Image graphBMI = LoadGifImage(Path.Combine(imagePath, graphFileFOCBMI));
				Graphics gBMI = Graphics.FromImage(graphBMI);
			
				Image graphWH = LoadGifImage(Path.Combine(imagePath, graphFileWTHT));
				Graphics gWH = System.Drawing.Graphics.FromImage(graphWH);
				
				// create field
				Font font = new Font("tahoma", 10, FontStyle.Bold);
				Brush brush = Brushes.Black;
				Pen pen = new Pen(brush, 1);
				try
				{
					// write patient name on graph
					gWH.DrawString("Name: " + ptName,
						font,
						brush,
						ConvertHoriztontalTwipsToPixels(graphWH,100),ConvertVerticalTwipsToPixels(graphWH,10));
					// write date on graph	
					gWH.DrawString("Date: " + DateTime.Now.ToShortDateString(),
						font,
						brush,
						ConvertHoriztontalTwipsToPixels(graphWH,100),ConvertVerticalTwipsToPixels(graphWH,1300));
					
					string[] graphData = RpmsString.PipePeices(rawData[5]);
					
					// for each data point
					foreach (string dataPoint in graphData)
					{
						// Empty points are skipped. Any other point needs at least five tilde
						// pieces; otherwise the indexing below throws into the catch, which blanks
						// the charts.
						if (dataPoint.Length != 0)
						{
							// try to graph data
							string[] pointData = RpmsString.TildaPeices(dataPoint);										
							
							float age = float.Parse(pointData[1]);
							string height = pointData[2];
							string weight = pointData[4];
							string bmi = (pointData.Length > 6) ? pointData[6] : "";
							
							// Height and weight are plotted only for ages over 22 months, while
							// BMI is plotted at any age.
							if (age > 22)
							{
								// For example, age 60 gives x = 7 + 60 * 18.1 / 12 = 97.5.
								float xCoordinate = 7 + age * 18.1f / 12;
								
								if (height.Length > 0)
								{
									float theHeight = float.Parse(height);
									// For example, height 100 gives y = 554 - 100 * 3.43 = 211.
									float yCoordinate = 554 - theHeight * 3.43f;
									pen.Width = 2;
									DrawCircle(gWH, pen, xCoordinate, yCoordinate, 3);
								}
								
								if (weight.Length > 0)
								{
									float theWeight = float.Parse(weight);
									// For example, weight 20 gives y = 674 - 20 * 3.41 = 605.8.
									float yCoordinate = 674 - theWeight * 3.41f;
									pen.Width = 2;
									DrawCircle(gWH, pen, xCoordinate, yCoordinate, 3);
									
									pen.Width = 1;
									gWH.DrawLine(pen,xCoordinate + 4,yCoordinate + 4,xCoordinate - 6,yCoordinate - 6);
								}
							}
							// always graph the BMI
							if (bmi.Length > 0)
							{
								// For example, age 60 and BMI 16 give x = -4.8 + 60 * 15.73 / 12 =
								// 73.85 and y = 538 - 16 * 14.54 = 305.36.
								float xCoordinate = -4.8f + age * 15.73f / 12;
								float theBMI = float.Parse(bmi);
								float yCoordinate = 538 - theBMI * 14.54f;
								pen.Brush = Brushes.Black;
								pen.Width = 2;
								DrawCircle(gBMI,pen, xCoordinate, yCoordinate,3);
							}
						}
					}
					
					if (ageInMonths < 24)
					{
						graphBMI.Dispose();
						graphBMI = LoadGifImage(Path.Combine(imagePath, noClinicalGraph));
					}
				}
				catch (Exception exc)
				{
					// As in the younger branch, a failure reloads both charts blank before saving.
					graphBMI = LoadGifImage(Path.Combine(imagePath, graphFileFOCBMI));
					gBMI = Graphics.FromImage(graphBMI);
					graphWH = LoadGifImage(Path.Combine(imagePath, graphFileWTHT));
					gWH = Graphics.FromImage(graphWH);
					Template().Installation().Log().Debug("Unable to generate graphs, defaulting to blank graphs", exc);
				}

				graphWH.Save(Path.Combine(imagePath, "WHGraph.bmp"));
				graphBMI.Save(Path.Combine(imagePath, "FOCnBMI.bmp"));
			
			}
			
		}

		public void FormSetup( PccPlusTemplate aTemplate)
		{
			Template(aTemplate);
			// Takes the image folder from the installation's application path in place of the
			// field default. MergeSetup reads and writes its files here.
			imagePath = Path.Combine(aTemplate.Installation().ApplicationPath(), "data");
		}

		public bool RequiresMerge()
		{
			return true;
		}

		public void MergeTearDown( PccPlusMailMerge aMerge)
		{}

		/// <summary>
		/// Draws the file onto a new 24-bit RGB bitmap with the same size and resolution, then
		/// disposes the source. This frees the file and gives a non-indexed image that drawing
		/// calls accept.
		/// </summary>
		public Image LoadGifImage(string aString)
		{
			Image image = Image.FromFile(aString);
			Image toReturn = new Bitmap(image.Width,
				image.Height,
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			((Bitmap) toReturn).SetResolution(image.HorizontalResolution, image.VerticalResolution);

			Graphics g = System.Drawing.Graphics.FromImage(toReturn);
			g.DrawImage(image,0,0);
			g.Dispose();
			
			image.Dispose();
			
			return toReturn;
		}

		public void PrintSetup()
		{}

		public bool RequiresPrint()
		{
			return true;
		}
		public void PrintTearDown()
		{}

		public void FormTearDown()
		{}
	}

}
