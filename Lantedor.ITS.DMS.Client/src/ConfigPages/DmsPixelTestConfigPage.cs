/*
 * Shows a sign's pixel-test history, lets the user request a new test, and draws the selected
 * test's failed pixels as a colored sign preview with a tooltip for each cell. The Entity setter
 * stores the sign id, and Refresh then loads the configuration and control service into fields,
 * fills the test list, selects the newest successful test and starts a blank preview render.
 * Selecting a test fetches its results and runs SetupImg on a background worker. The worker paints
 * failures into a bitmap, renders it through the MULTI graphic pipeline and stores a row-to-column
 * failure map that the mouse handlers read.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Client.Utils;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Plugins.CommonEx.Extensions;
using Lantedor.Plugins.CommonEx.WPF;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;
using GalaSoft.MvvmLight.CommandWpf;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using ITSCommon.Serialization;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using EmoImage = Lantedor.Plugins.CommonEx.WPF.Image;
using Input = Lantedor.Plugins.CommonEx.WPF.Input;

namespace Lantedor.ITS.DMS.Client.ConfigPages {
	public sealed class DmsPixelTestConfigPage : ConfigPage {
		private Guid m_dmsGuid;
		private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DmsPixelTestConfigPage));
		private DmsPixelTestConfigPageView m_view;
		private DMSConfiguration m_dmsConfig;
		private IDMSControlService m_service;

		protected override EntityType EntityType {
			get { return EntityType.CustomEntity; }
		}

		protected override ImageSource Image {
			get { return new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/Display.png")); }
		}

		/// <summary>
		/// The page is shown only for entities of the DMS custom type that the local-host role does
		/// not own and whose model is neither color-code variant. If the XML yields no
		/// configuration, config?.Model is null, differs from both models, and the page is still
		/// shown. The id is stored only on the visible path, so a hidden page keeps any earlier id.
		/// </summary>
		protected override Guid Entity {
			set {
				var entity = Workspace.Sdk.GetEntity(value) as CustomEntity;
				if (entity != null && (entity.CustomEntityType == Constants.DmsEntityTypeIdentifier) && entity.OwnerRoleType != RoleType.LocalHost) {
					var config = SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml);
					if((config?.Model != DmsModel.ColorCodeProjector) && (config?.Model != DmsModel.ColorCodeSmart)) {
						IsVisible = true;
						m_dmsGuid = value;
						return;
					}
				}
				IsVisible = false;
			}
		}

		protected override void Activate() {
			// Each activation marks the page as having no pending changes.
			IsDirty = false;
		}

		protected override void Initialize() {
			m_view = new DmsPixelTestConfigPageView {
				DataContext = this
			};
			// The list is sorted newest request first; EventReceived refreshes the view so
			// in-place updates are re-sorted.
			PixelTestListViewSource = new CollectionViewSource {
				Source = m_pixelTests,
				SortDescriptions = { new SortDescription(nameof(PixelTestInfo.TestRequestedTimeUtc), ListSortDirection.Descending) }
			};
			PixelTestResultsErrorMessages = new CollectionViewSource {
				Source = m_errorMsgs
			};
			View = m_view;
			m_view.ZoomInPath.Data = GetGeometry(Shape.Plus);
			m_view.ZoomOutPath.Data = GetGeometry(Shape.Minus);
			m_view.HomePath.Data = GetGeometry(Shape.Home);				
		}

		protected override string Name {
			get { return Resources.STE_TITLE_PIXEL_TEST; }
		}

		protected override void Refresh() {
			// Both lookups must succeed before m_dmsConfig and m_service are assigned. On an early
			// return they keep their earlier values, which are null on first load, and SetupImg
			// and the SelectedPixelTest setter both read them.
			var controlService = IoC.GetInstance<IDMSControlService>();
			if (controlService == null) {
				m_logger.TraceError("The DMS Control service is null. Cannot do anything without it.");
				return;
			}
			var dmsConfig = SerializationHelper.Deserialize<DMSConfiguration>((Workspace.Sdk.GetEntity(m_dmsGuid) as CustomEntity)?.Xml);
			if (dmsConfig == null) {
				m_logger.TraceError("Unable to acquire the DmsConfig");
				return;
			}
			m_dmsConfig = dmsConfig;
			m_service = controlService;
			// A reported error is only logged and the returned list is still passed on; SetupTests
			// clears both lists and stops when the list is null.
			var results = m_service.GetPixelTestsList(m_dmsGuid, out var error);
			if (error != null) {
				m_logger.TraceError("The DMS Control Service returned a null pixel test list. Something must have gone wrong. " + error);
			}
			LegendItems.Clear();
			LegendItems.AddRange( m_failureColorPairs );
			// Selecting the newest successful test starts a results render, and SetupImg() then
			// starts a blank render that also builds the hover grid. The two workers can finish in
			// either order, which the isCurrent check in SetupImg resolves.
			SetupTests(results, true);
			SetupImg();
			Workspace.Sdk.EventReceived += EventReceived;
			// An empty property name tells WPF bindings that every property may have changed; the
			// page uses this instead of notifications for single properties.
			OnPropertyChanged(string.Empty);
		}
		private void EventReceived(object sender, EventReceivedEventArgs e) {
			// Only custom events whose source is this sign are handled.
			if (!(e is CustomEventReceivedEventArgs customEvent) || customEvent?.SourceGuid != m_dmsGuid)
				return;
			var payload = SerializationHelper.Deserialize<DmsPixelTestsCompletedEventPayload>(customEvent.Message);
			if (payload != null) {
				foreach (var info in payload.RecentlyCompletedTests) {
					// Completed tests that are not in the local list are skipped.
					var existing = m_pixelTests.FirstOrDefault(x => x.Guid == info.Guid);
					existing?.Update(info);
				}
				// Updates change items in place, so the view is refreshed to reapply the
				// descending request-time sort.
				PixelTestListViewSource.View.Refresh();
			}
		}


		/// <summary>
		/// Gives the preview color for a pixel with exactly one failure type; a pixel whose list
		/// has zero or several types uses m_multipleFailures. A type missing from this map throws
		/// KeyNotFoundException inside the render worker, and the completion handler logs it.
		/// </summary>
		private static readonly Dictionary<DMSComms.PixelFailureType, Color> m_colors = new Dictionary<DMSComms.PixelFailureType, Color> {
			{ DMSComms.PixelFailureType.shortedPixelOrOpenDriver, Color.OrangeRed },
			{ DMSComms.PixelFailureType.colorError, Color.PaleGoldenrod },
			{ DMSComms.PixelFailureType.brightnessError, Color.LimeGreen },
			{ DMSComms.PixelFailureType.dimTest, Color.Gray },
			{ DMSComms.PixelFailureType.openPixelOrShortedDriver, Color.Yellow },
			{ DMSComms.PixelFailureType.backgroundError, Color.Crimson }
		};
		private static readonly Color m_multipleFailures = Color.Blue;
		private static readonly Color m_okPixel = Color.Black;
		private static readonly List<PixelFailureColorPair> m_failureColorPairs = new List<PixelFailureColorPair>();

		/// <summary>
		/// Builds the legend once per process. The multiple-failures and OK entries carry text,
		/// while each failure-type entry sets only its type and color, so its place in the Text
		/// ordering depends on what PixelFailureColorPair returns for Text. Refresh copies this
		/// list into LegendItems.
		/// </summary>
		static DmsPixelTestConfigPage() {
			var list = new List<PixelFailureColorPair> {
				new PixelFailureColorPair {
					Color = m_multipleFailures,
					Text = Resources.STE_LABEL_PIXEL_MULTIPLE_FAILURES
				},
				new PixelFailureColorPair {
					Text = Resources.STE_BUTTON_OK,
					Color = m_okPixel
				}
			};
			foreach (var pair in m_colors) {
				list.Add(new PixelFailureColorPair {
					Color = pair.Value,
					Failure = pair.Key
				});
			}
			var sortedList = list.OrderBy(item => item.Text).ToList();
			m_failureColorPairs.AddRange(sortedList);
		}

		public ObservableCollection<PixelFailureColorPair> LegendItems { get; } = new ObservableCollection<PixelFailureColorPair>();

		/// <summary>
		/// Collection View Source for the Texts of the Pixel Test Results
		/// </summary>
		public CollectionViewSource PixelTestResultsErrorMessages { get; set; }

		/// <summary>
		/// Setup for the Pixel Test Results Errors Msgs
		/// </summary>
		private void SetupErrorMsgs(IEnumerable<string> list) {
			// Clearing first means a result set without messages leaves the box empty; a null list
			// only clears.
			m_errorMsgs.Clear();
			if (list == null)
				return;
			foreach (var item in list) {
				m_errorMsgs.Add(item);
			}
		}

		public Visibility PixelTestResultsImgVisibility { get; set; } = Visibility.Collapsed;
		public Visibility PixelTestResultsSpacerVisibility { get; set; } = Visibility.Collapsed;
		public Visibility PixelTestResultsErrorBoxVisibility { get; set; } = Visibility.Collapsed;
		private readonly ObservableCollection<string> m_errorMsgs = new ObservableCollection<string>();
		public ImageSource PixelTestResultsImg { get; private set; }
		public int PixelTestImgWidth { get; set; } = 365;
		public int PixelTestImgHeight { get; set; } = 300;

		/// <summary>
		/// Converts the GDI+ bitmap to WPF by writing it as BMP into memory. OnLoad caching reads
		/// the whole stream during EndInit, so the stream can be disposed when the using block
		/// ends. Freeze lets an image built on the worker thread be used by the UI thread. Any
		/// exception, including one from a PageImage whose Image is null, is logged and yields
		/// null.
		/// </summary>
		private static BitmapImage CreateGraphicImage(PageImage pageImage) {
			try {
				using (var imgStream = new MemoryStream()) {
					pageImage.Image.Save(imgStream, ImageFormat.Bmp);
					imgStream.Position = 0;
					var imgSource = new BitmapImage();
					imgSource.BeginInit();
					imgSource.CacheOption = BitmapCacheOption.OnLoad;
					imgSource.StreamSource = imgStream;
					imgSource.EndInit();
					imgSource.Freeze();
					return imgSource;
				}
			} catch (Exception e) {
				m_logger.TraceError("Error during preview page: " + e.Message, e);
				return null;
			}
		}

		private PageImage CreatePageImg(Bitmap bitmap) {
			var localGraphics = new List<DMSGraphics>() {
				DMSGraphics.CreateFromBitmap(0, bitmap)
			};
			var additionalParams = new MultiParams() {
				InterCharSpacing = m_dmsConfig.InterCharSpacing,
				InterLineSpacing = m_dmsConfig.InterLineSpacing,
				Justification = m_dmsConfig.DefaultJustification,
				FGColor = m_dmsConfig.DefaultFontColor,
				BGColor = m_dmsConfig.DefaultBackgroundColor
			};
			var service = IoC.GetInstance<IDMSControlService>();
			if (service == null)
				return null;
			var usedFont = service.GetFontForDms(m_dmsGuid, m_dmsConfig.FontGuid);
			var multiParser = new MultiParser();
			var imageListener = new ImageCreatingMultiParseListener(m_dmsConfig.HeightPixels, m_dmsConfig.WidthPixels, usedFont, additionalParams, m_dmsConfig.HasBeacons, false, m_dmsConfig.AspectRatio, m_dmsConfig.BeaconColor, m_dmsConfig.FrameColor) {
				GridSizePixels = m_dmsConfig.GridSizePixels,
				PixelType = m_dmsConfig.PixelShape,
				StoredGraphics = localGraphics
			};
			// Removes any existing listeners so only the image listener receives the parse.
			multiParser.Listeners.Clear();
			multiParser.Listeners.Add(imageListener);
			multiParser.Parse("[g0,1,1]");

			var graphicMsg = imageListener.GetGraphicMessage();
			// Only the first page is drawn, and the configured grid size becomes the gap
			// subtracted from each cell.
			return CreatePageImage(graphicMsg.Pages[0], graphicMsg.GridSizePixels);
		}

		private PageImage CreatePageImage(GraphicPage graphicPg, int gap) {
			PageImage results = null;
			try {
				results = new PageImage() {
					PageOffTime = graphicPg.PageOffTime,
					PageOnTime = graphicPg.PageOnTime
				};
				// The pixel height of the image
				var pixelHeight = graphicPg.PixelHeight;
				var asp = graphicPg.DesiredAspectRatio;
				var imgHeight = m_dmsConfig.HeightPixels * pixelHeight;
				// Each sign row is pixelHeight image pixels tall, and each column is a share of
				// the aspect-scaled width. For example, 27 rows, pixelHeight 10, aspect 2.0 and
				// 105 columns give imgHeight 270, imgWidth 540/105 = 5 by integer division, and a
				// 525 by 270 bitmap. Widths below 3 are raised to 3.
				var imgWidth = (int)(imgHeight * asp) / m_dmsConfig.WidthPixels;
				if (imgWidth < 3) {
					imgWidth = 3;
				}
				var fullImgWidth = graphicPg.WidthPixels * imgWidth;
				results.Image = new Bitmap(fullImgWidth, imgHeight);
				var g = Graphics.FromImage(results.Image);
				var bgRect = new Rectangle(0, 0, results.Image.Width, results.Image.Height);
				var bgBrush = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
				g.FillRectangle(bgBrush, bgRect);
				// Cells are drawn gap pixels smaller than their slot so the black fill separates
				// them; imgWidth 5, pixelHeight 10 and gap 1 give a 4 by 9 cell.
				var rect = new Rectangle(0, 0, imgWidth - gap, pixelHeight - gap);
				var brush = new SolidBrush(Color.FromArgb(255,0,0,0));
				for (int i = 0; i < m_dmsConfig.HeightPixels; ++i) {
					for (int j = 0; j < m_dmsConfig.WidthPixels; ++j) {
						var pixelColor = (DMSColor)graphicPg.Pixmap[i][j];
						// Background-colored pixels are skipped and show the black fill.
						if (pixelColor == graphicPg.BackgroundColor)
							continue;
						rect.Y = i * pixelHeight;
						rect.X = j * imgWidth;
						var red = DMSColorUtils.GetRedChannel(pixelColor);
						var green = DMSColorUtils.GetGreenChannel(pixelColor);
						var blue = DMSColorUtils.GetBlueChannel(pixelColor);
						brush.Color = Color.FromArgb(255, red, green, blue);
						// Circular pixels are drawn as ellipses inscribed in the cell rectangle.
						if (graphicPg.PixelType == GraphicPage.PixelShape.circular)
							g.FillEllipse(brush, rect);
						else
							g.FillRectangle(brush, rect);

					}
				}
			}
			catch (Exception e) {
				// After logging, the partly built PageImage is returned, possibly with no Image,
				// and CreateGraphicImage then yields null.
				m_logger.TraceError(e, "Couldn't make the image?");
			}
			return results;
		}

		/// <summary>
		/// Builds the two-level map row to column to failure, using zero-based keys Y-1 and X-1.
		/// The outer call creates the row dictionary if absent and then recurses with T =
		/// PixelFailure, depth 2 and key X-1, which stores the failure. If that column already
		/// exists, the next recursion has depth 3 and a null dictionary, so it logs and returns,
		/// and the first failure at those coordinates wins. Example: failure (X 4, Y 2) lands at
		/// map[1][3].
		/// </summary>
		private void AddToFailureGrid<T>(PixelFailure failure, IDictionary currentDict, int? key = null, int depth = 1) where T : new() {
			if (depth > 2) {
				m_logger.TraceDebug(
					$"Somehow we ended up with a dictionary setup thats too deep... returning. Failure: ({failure.X}, {failure.Y}), key: {key} | \n{System.Environment.StackTrace}"
				);
				return;
			}
			// T Should either be PixelFailure or a Dictionary<int, PixelFailure>
			// So if its anything else we're in a pickle.
			var currentKey = key ?? failure.Y - 1;
			var value = default(object);
			var processDone = false;
			if (!currentDict.Contains(currentKey)) {
				if (typeof(T) == typeof(PixelFailure)) {
					value = failure;
					processDone = true;
				}
				else
					value = new T();
				currentDict.Add(currentKey, value);
			}
			else {
				value = currentDict[currentKey];
			}
			if (processDone)
				return;
			AddToFailureGrid<PixelFailure>(failure, value as IDictionary, failure.X - 1, ++depth);
		}

		/// <summary>
		/// Holds the current failure map read by DoToolTipText; a completed current render replaces
		/// it whole.
		/// </summary>
		Dictionary<int, Dictionary<int, PixelFailure>> m_failureGrid = new Dictionary<int, Dictionary<int, PixelFailure>>();
		/// <summary>
		/// With results null, the worker renders a blank sign and the completion handler rebuilds
		/// the hover grid. With results, it paints the failures and updates the visibility flags
		/// and error messages.
		/// </summary>
		private void SetupImg(PixelTestResults results = null) {
			try {
				var bw = new BackgroundWorker();
				bw.DoWork += (object obj, DoWorkEventArgs args) => {
					// Uses one bitmap pixel per sign pixel; failure coordinates are one-based,
					// hence the minus one.
					var bitmap = new Bitmap(m_dmsConfig.WidthPixels, m_dmsConfig.HeightPixels);
					var errorsByColumn = new Dictionary<int, Dictionary<int, PixelFailure>>();
					if (results != null && results.PixelFailures.Any()) {
						var outOfBoundsPixelFailures = new List<PixelFailure>();
						foreach (var failure in results.PixelFailures) {
							var failureColor = failure.FailureList.Count == 1
								? m_colors[failure.FailureList[0]]
								: m_multipleFailures;
							var x = failure.X - 1;
							var y = failure.Y - 1;
							// Failures outside the configured size are neither drawn nor mapped,
							// so they get no tooltip and are only logged. Example: on a sign 105
							// pixels wide, X 106 gives x 105, which fails x < 105.
							if (x >= 0 && y >= 0 && x < bitmap.Width && y < bitmap.Height) {
								bitmap.SetPixel(x, y, failureColor);
								AddToFailureGrid<Dictionary<int, PixelFailure>>(failure, errorsByColumn);
							}
							else {
								outOfBoundsPixelFailures.Add(failure);
							}
						}
						if (outOfBoundsPixelFailures.Any()) {
							m_logger.TraceDebug("Here are the pixel failures that were outside the configured dimensions of the sign:\n\r" + SerializationHelper.Serialize(outOfBoundsPixelFailures));
						}
					}
					var pageImage = CreatePageImg(bitmap);
					// A null page image leaves Result null, and the completion handler ignores
					// that.
					if (pageImage == null)
						return;
					BitmapImage img = CreateGraphicImage(pageImage);
					args.Result = new Tuple<BitmapImage, Dictionary<int, Dictionary<int, PixelFailure>>>(
						img,
						errorsByColumn
					);
				};
				bw.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs args) => {
					if (args.Error != null) {
						m_logger.TraceError(args.Error, "Couldn't build the pixel test image.");
						return;
					}
					if (args.Result == null)
						return;
					var result = (Tuple<BitmapImage, Dictionary<int, Dictionary<int, PixelFailure>>>)args.Result;
					// A render with results always applies. A blank render applies only when no
					// test is selected or the selected test has no results, so it cannot overwrite
					// a finished test render's image or map.
					var isCurrent = results != null || m_selectedTest == null || m_selectedResults == null;
					if (isCurrent) {
						m_failureGrid.Clear();
						m_failureGrid = result.Item2;
					}
					// Zoom is reset for every completed render, including one whose image is
					// discarded.
					m_view.ZoomBorder.Reset();
					if (results != null) {
						PixelTestResultsImgVisibility = results.PixelFailures.Any()
						? Visibility.Visible
						: Visibility.Collapsed;
						if (results.ErrorMeesages.Any()) {
							PixelTestResultsErrorBoxVisibility = Visibility.Visible;
							SetupErrorMsgs(results.ErrorMeesages);
						}
						else {
							PixelTestResultsErrorBoxVisibility = Visibility.Collapsed;
						}
						PixelTestResultsSpacerVisibility = results.ErrorMeesages.Any() && results.PixelFailures.Any()
						? Visibility.Visible
						: Visibility.Collapsed;
					}
					else {
						// Gives the hover grid one equal star row and column per sign pixel, so
						// FindRow and FindCol map a mouse position to sign cells. Only a blank
						// render, such as the one Refresh starts, builds it.
						var pixelTestResultGrid = m_view.PixelTestResultGrid;
						pixelTestResultGrid.RowDefinitions.Clear();
						pixelTestResultGrid.ColumnDefinitions.Clear();
						for (var i = 0; i < m_dmsConfig.WidthPixels; i++) {
							pixelTestResultGrid.ColumnDefinitions.Add(new ColumnDefinition {
								Width = new GridLength(1, GridUnitType.Star)
							});
						}
						for (var i = 0; i < m_dmsConfig.HeightPixels; i++) {
							pixelTestResultGrid.RowDefinitions.Add(new RowDefinition {
								Height = new GridLength(1, GridUnitType.Star)
							});
						}
						PixelTestResultsRows = m_dmsConfig.HeightPixels;
						PixelTestResultsColumns = m_dmsConfig.WidthPixels;
					}
					if (isCurrent)
						PixelTestResultsImg = result.Item1;
					OnPropertyChanged(string.Empty);
				};
				bw.RunWorkerAsync();
			}
			catch (Exception e) {
				m_logger.TraceError(e, "What the heck happened here...?");
			}
			// Raised right after the worker starts and before its result exists; the completion
			// handler raises it again.
			OnPropertyChanged(string.Empty);
		}

		public int PixelTestResultsRows { get; set; }
		public int PixelTestResultsColumns { get; set; }
		public double PixelTestToolTipHorizontal { get; set; }
		public double PixelTestToolTipVertical { get; set; }
		public string PixelTestToolTipText { get; set; } = string.Empty;
		/// <summary>
		/// Reports open only while there is text, so hovering over a cell with no failure shows
		/// nothing even when m_isOpen is true.
		/// </summary>
		public bool PixelTestToolTipIsOpen {
			get {
				return !string.IsNullOrEmpty(PixelTestToolTipText) && m_isOpen;
			}
			set {
				m_isOpen = value;
				OnPropertyChanged(string.Empty);
			}
		}
		public void OnMouseMove(object sender, MouseEventArgs args) {
			if (args == null)
				throw new ArgumentNullException(nameof(args));
			if (!PixelTestToolTipIsOpen) {
				PixelTestToolTipIsOpen = true;
			}
			var currentPos = args.GetPosition((IInputElement)sender);
			var currentZoom = m_view.ZoomBorder.GetZoom();
			// The 12-unit pointer offset is divided by the current zoom: 6 units at zoom 2, 24 at
			// zoom 0.5.
			PixelTestToolTipHorizontal = currentPos.X + 12.0 / currentZoom;
			PixelTestToolTipVertical = currentPos.Y + 12.0 / currentZoom;
			OnPropertyChanged(string.Empty);
		}

		public void OnMouseDown(object sender, MouseEventArgs args) {
			OnPropertyChanged(string.Empty);
		}

		public void OnMouseEnter(object sender, MouseEventArgs args) {
			PixelTestToolTipIsOpen = true;
			OnPropertyChanged(string.Empty);
		}
		public void OnMouseVacate(object sender, MouseEventArgs args) {
			PixelTestToolTipText = string.Empty;
			PixelTestToolTipIsOpen = false;
			OnPropertyChanged(string.Empty);
		}
		public void OnMouseCapture(object sender, MouseEventArgs args) {
			if (!PixelTestToolTipIsOpen) {
				PixelTestToolTipIsOpen = true;
				OnPropertyChanged(string.Empty);
			}
		}
		public void OnMouseLeave(object sender, MouseEventArgs args) {
			PixelTestToolTipIsOpen = false;
			PixelTestToolTipText = string.Empty;
			// Resetting to -1 makes the next move into the grid count as a cell change, so the
			// text is rebuilt even over the same cell.
			currentCol = -1;
			currentRow = -1;
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// Adds up row heights until the sum passes the position. With three 10-unit rows, Y 15
		/// gives 1, and Y 35 is past every row and gives 3, which has no map entry and so shows no
		/// tooltip. With no rows it returns 0.
		/// </summary>
		private static int FindRow(Point pos, Grid grid) {
			var currentPosY = pos.Y;
			double testPos = 0;
			int i = 0;
			foreach (var rowDef in grid.RowDefinitions) {
				testPos += rowDef.ActualHeight;
				if (currentPosY < testPos) {
					break;
				}
				i++;
			}
			return i;
		}

		/// <summary>
		/// Does the same walk over column widths and returns the column count when the position is
		/// past the last column.
		/// </summary>
		private static int FindCol(Point pos, Grid grid) {
			var currentPosX = pos.X;
			double testPos = 0;
			int i = 0;
			foreach (var colDef in grid.ColumnDefinitions) {
				testPos += colDef.ActualWidth;
				if (currentPosX < testPos) {
					break;
				}
				i++;
			}
			return i;
		}
		int currentRow = -1;
		int currentCol = -1;

		public void OnGridMouseMove(object sender, MouseEventArgs e) {
			if (e == null)
				throw new ArgumentNullException(nameof(e));

			var grid = (Grid)sender;
			var position = e.GetPosition(grid);
			var rIdx = FindRow(position, grid);
			var cIdx = FindCol(position, grid);
			bool changed = false;
			if (rIdx != currentRow) {
				changed = true;
				currentRow = rIdx;
			}

			if (cIdx != currentCol) {
				changed = true;
				currentCol = cIdx;
			}

			// Text is rebuilt only when the cell changes, not on every move within a cell.
			if (changed) {
				DoToolTipText();
			}
		}

		/// <summary>
		/// Row and column are zero-based like the map keys, so cell (row 1, column 3) shows failure
		/// (X 4, Y 2) with one line per failure type. The text is empty for cells without a
		/// failure.
		/// </summary>
		private void DoToolTipText() {
			string newText = string.Empty;
			if (m_failureGrid.TryGetValue(currentRow, out var rowGrid) &&
				rowGrid.TryGetValue(currentCol, out var failure)) {
				newText = $"({failure.X}, {failure.Y}):\n";
				foreach (var failureType in failure.FailureList) {
					newText += $"{EnumToString.Format(failureType)}\n";
				}
			}
			PixelTestToolTipText = newText;
		}

		private PixelTestInfo m_selectedTest;
		private PixelTestResults m_selectedResults;
		public PixelTestInfo SelectedPixelTest {
			get {
				return m_selectedTest;
			}
			// The Equals check skips a repeat selection. A non-null test fetches its results
			// synchronously from m_service, which Refresh must have set. A null selection leaves
			// the image and m_selectedResults unchanged. If the service returns null results,
			// SetupImg draws a blank sign, and isCurrent accepts it because m_selectedResults is
			// then null.
			set {
				if (Equals(value, m_selectedTest)) {
					return;
				}
				m_selectedTest = value;
				if (m_selectedTest != null) {
					var results = m_service.GetPixelTestResults(m_dmsGuid, m_selectedTest.Guid, out var errMsg);
					m_selectedResults = results;
					if (!string.IsNullOrEmpty(errMsg)) {
						m_logger.TraceWarning($"Error getting pixel test results: {errMsg}");
					}
					SetupImg(results);
				}
				OnPropertyChanged(string.Empty);
			}
		}

		public CollectionViewSource PixelTestListViewSource { get; set; }

		private readonly ObservableCollection<PixelTestInfo> m_pixelTests = new ObservableCollection<PixelTestInfo>();

		private void SetupTests(IEnumerable<PixelTestInfo> list, bool doSelect = false) {
			m_pixelTests.Clear();
			m_errorMsgs.Clear();
			// Reads the previous selection's id before the list is replaced; a null list leaves
			// both lists empty and the selection unchanged.
			var prevTestIdToSelect = SelectedPixelTest?.Guid ?? Guid.Empty;
			if (list == null)
				return;
			var currentList = list.ToList();
			m_pixelTests.AddRange(currentList);

			// Without doSelect, the same id is looked up in the new list. The selection becomes
			// null if the test is gone, and if the new entry is not Equal to the old one the
			// setter fetches its results again.
			if (!doSelect) {
				if (prevTestIdToSelect != Guid.Empty) {
					var goodPrevious = currentList.Find(p => p.Guid == prevTestIdToSelect);
					SelectedPixelTest = goodPrevious;
				}
				return;
			}

			// With doSelect, the newest completed successful test is chosen. When none succeeded,
			// First throws, the exception is caught and logged, and the selection stays as it was.
			try {
				var goodlist = currentList.Where(t => t.Success);
				SelectedPixelTest = goodlist.OrderByDescending(t=>t.TestCompletionTimeUtc).First();
			}
			catch (Exception e) {
				m_logger.TraceError(e, "Attempted to find the selected Item...");
			}
		}

		public ICommand StartTestCommand {
			get { return m_startTestCommand ?? (m_startTestCommand = new RelayCommand(ExecuteStartTestCommand, CanExecuteStartTestCommand)); }
		}

		private static bool CanExecuteStartTestCommand() {
			return true;
		}

		private void ExecuteStartTestCommand() {
			// Asks for confirmation with a 60-second timeout; answering with the second input, the
			// No button, stops here.
			var response = EmoMessageBox.Show(Resources.STE_TITLE_PIXEL_TEST_REQUESTED, Resources.STE_MSG_PIXEL_TEST_REQUESTED, Resources.STE_BUTTON_YES, null, Resources.STE_BUTTON_NO, null, EmoImage.Question, Input.Input2, TimeSpan.FromSeconds(60));
			if (response.SelectedInput == Input.Input2)
				return;
			// The service call runs on a worker thread, and BackgroundWorker raises the completion
			// handler on the starting context, where the bound collection can be changed.
			var bw = new BackgroundWorker();
			bw.DoWork += (object obj, DoWorkEventArgs args) => {
				var initiatedInfo = m_service.StartPixelTest(m_dmsGuid, out var error);
				args.Result = new ServiceResults { Info = initiatedInfo, ErrMsg = error };
			};
			bw.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs args) => {
				var result = (ServiceResults)args.Result;
				if (result == null)
					return;
				// A null error message counts as success: the new test is appended and the sorted
				// view places it by request time. Otherwise the message is shown with a 30-second
				// timeout.
				if (result.ErrMsg == null) {
					m_pixelTests.Add(result.Info);
					OnPropertyChanged(string.Empty);
					return;
				}
				EmoMessageBox.Show(Resources.STE_TITLE_PIXEL_TEST_REQUEST_FAILED, result.ErrMsg, Resources.STE_BUTTON_OK, null, null, null, EmoImage.Caution, Input.Input1, TimeSpan.FromSeconds(30));
			};
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Carries both outputs of StartPixelTest from the worker to the completion handler.
		/// </summary>
		internal class ServiceResults {
			public string ErrMsg { get; set; }
			public PixelTestInfo Info { get; set; }
		}

		public ICommand RefreshTestListCommand {
			get { return m_refreshCommand ?? (m_refreshCommand = new RelayCommand(ExecuteRefreshCommand, CanExecuteRefreshCommand)); }
		}

		private static bool CanExecuteRefreshCommand() {
			return true;
		}

		private void ExecuteRefreshCommand() {
			var bw = new BackgroundWorker();
			bw.DoWork += (object obj, DoWorkEventArgs args) => {
				// The service error is discarded; SetupTests without doSelect keeps the current
				// selection if it is still listed.
				var results = m_service.GetPixelTestsList(m_dmsGuid, out var error);
				args.Result = results;
			};
			bw.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs args) => {
				var results = (IEnumerable<PixelTestInfo>)args.Result;
				SetupTests(results);
				OnPropertyChanged(string.Empty);
			};
			bw.RunWorkerAsync();
		}

		private ICommand m_startTestCommand;
		private ICommand m_refreshCommand;
		private bool m_isOpen;

		private enum Shape {
			Home,
			Minus,
			Plus
		}
		/// <summary>
		/// Holds parsed geometries keyed by shape, shared by all instances of the page.
		/// </summary>
		private static readonly ConcurrentDictionary<Shape, Geometry> Geometries = new ConcurrentDictionary<Shape, Geometry>();

		/// <summary>
		/// Getter for the Geometry
		/// </summary>
		/// <param name="shape">Home, Minus, Plus</param>
		/// <returns>Geometry</returns>
		private static Geometry GetGeometry(Shape shape) {
			Geometry result;
			if (!Geometries.ContainsKey(shape)) {
				result = Geometry.Parse(GetData(shape));
				if (!Geometries.TryAdd(shape, result))
					m_logger.TraceError(string.Format("Unable to add geometry to dictionary for shape: {0}", shape));
			}
			else {
				if (!Geometries.TryGetValue(shape, out result))
					m_logger.TraceError(string.Format("Unable to find the geometry for shape: {0}", shape));
			}
			return result;
		}

		/// <summary>
		/// Getter for the Data Strings
		/// </summary>
		/// <param name="shape">Home, Minus, Plus</param>
		/// <returns>string</returns>
		private static string GetData(Shape shape) {
			switch (shape) {
				case Shape.Home:
					return "M22,15.5L22,23Q22,23.406 21.703,23.703 21.406,24 21,24L15,24 15,18 11,18 11,24 5,24Q4.594,24 4.297,23.703 4,23.406 4,23L4,15.5Q4,15.484 4.008,15.453 4.016,15.422 4.016,15.406L13,8 21.984,15.406Q22,15.437,22,15.5z M25.484,14.422L24.515,15.578Q24.39,15.719,24.187,15.75L24.14,15.75Q23.937,15.75,23.812,15.641L12.999,6.625 2.186,15.641Q1.999,15.766 1.811,15.75 1.608,15.719 1.483,15.578L0.514,14.422Q0.389,14.266 0.405,14.055 0.421,13.844 0.577,13.719L11.811,4.36Q12.311,3.954 12.999,3.954 13.687,3.954 14.187,4.36L18,7.547 18,4.5Q18,4.281 18.141,4.141 18.282,4.001 18.5,4L21.5,4Q21.719,4 21.859,4.141 21.999,4.282 22,4.5L22,10.875 25.422,13.719Q25.578,13.844 25.594,14.055 25.61,14.266 25.485,14.422z";
				case Shape.Minus:
					return "M22,11.5L22,14.5Q22,15.125 21.562,15.562 21.124,15.999 20.5,16L1.5,16Q0.875,16 0.438,15.562 0.00099999999999989,15.124 -5.55111512312578E-17,14.5L-5.55111512312578E-17,11.5Q-5.55111512312578E-17,10.875 0.438,10.438 0.876,10.001 1.5,10L20.5,10Q21.125,10 21.562,10.438 21.999,10.876 22,11.5z";
				case Shape.Plus:
					return "M22,11.5L22,14.5Q22,15.125 21.562,15.562 21.124,15.999 20.5,16L14,16 14,22.5Q14,23.125 13.562,23.562 13.124,23.999 12.5,24L9.5,24Q8.875,24 8.438,23.562 8.001,23.124 8,22.5L8,16 1.5,16Q0.875,16 0.438,15.562 0.00099999999999989,15.124 -5.55111512312578E-17,14.5L-5.55111512312578E-17,11.5Q-5.55111512312578E-17,10.875 0.438,10.438 0.876,10.001 1.5,10L8,10 8,3.5Q8,2.875 8.438,2.438 8.876,2.001 9.5,2L12.5,2Q13.125,2 13.562,2.438 13.999,2.876 14,3.5L14,10 20.5,10Q21.125,10 21.562,10.438 21.999,10.876 22,11.5z";
				default:
					throw new ArgumentOutOfRangeException(nameof(shape));
			}
		}
	}
}
