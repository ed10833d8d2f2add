/*
 * Hides large, centred images in a PDF that look like watermarks and saves the result to a new
 * file. Remove opens the document, optionally with a password, and walks its pages. For each page,
 * RemoveImageWatermarksFromPage collects the image placements and asks IsLikelyImageWatermark
 * about each one. That check compares each image's size, position and rotation against the page
 * using fixed thresholds. The shared static logger records every decision, and a logging failure
 * never interrupts processing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Pdf;
namespace Document_Viewer.ViewModels
{
public sealed class PdfWatermarkRemover
{
private static readonly LogGenerator logger = new LogGenerator(
"pdfimagewatermarkremover");
private readonly string _inputPath;
private readonly string _outputPath;
/// <summary>
/// A null or whitespace password opens the document without one.
/// </summary>
private readonly string? _password;
public PdfWatermarkRemover(
string inputPath,
string outputPath,
string? password = null)
{
if (string.IsNullOrWhiteSpace(inputPath))
{
throw new ArgumentException(
"Input PDF path is required.",
nameof(inputPath));
}
if (string.IsNullOrWhiteSpace(outputPath))
{
throw new ArgumentException(
"Output PDF path is required.",
nameof(outputPath));
}
_inputPath = inputPath;
_outputPath = outputPath;
_password = password;
}
private static void Log(string message)
{
try
{
// Logging must never stop the PDF from saving.
// This is intentionally special: it does not throw on logging failure.
logger.WriteLog(message);
}
catch
{
// Swallow intentionally.
}
}
public void Remove(
bool demo,
CancellationToken cancellationToken)
{
cancellationToken.ThrowIfCancellationRequested();
if (!File.Exists(_inputPath))
{
throw new FileNotFoundException(
"Input PDF file was not found.",
_inputPath);
}
// A bare file name resolves against the current directory, so its parent directory still gets
// created. Path.GetDirectoryName returns null for a root path, and the guard skips that case.
var outputFullPath = Path.GetFullPath(_outputPath);
var outputDirectory = Path.GetDirectoryName(outputFullPath);
if (!string.IsNullOrWhiteSpace(outputDirectory))
{
Directory.CreateDirectory(outputDirectory);
}
Log(
$"PDF WATERMARK REMOVAL START | " +
$"Input={_inputPath} | " +
$"Output={_outputPath} | " +
$"Demo={demo}");
// This is declared outside the try so the finally block can dispose it even when loading,
// cancellation or saving throws.
Document? pdfDocument = null;
try
{
cancellationToken.ThrowIfCancellationRequested();
if (string.IsNullOrWhiteSpace(_password))
{
pdfDocument = new Document(_inputPath);
}
else
{
pdfDocument = new Document(_inputPath, _password);
}
cancellationToken.ThrowIfCancellationRequested();
var pageCount = pdfDocument.Pages.Count;
Log($"PDF LOADED | Pages={pageCount}");
// Aspose page collections are 1-based, so the loop runs from 1 to Count inclusive.
for (var pageNumber = 1; pageNumber <= pageCount; pageNumber++)
{
cancellationToken.ThrowIfCancellationRequested();
var page = pdfDocument.Pages[pageNumber];
if (page is null)
{
continue;
}
Log(
$"PROCESSING PAGE | " +
$"Page={pageNumber}/{pageCount}");
RemoveImageWatermarksFromPage(
page,
cancellationToken);
}
cancellationToken.ThrowIfCancellationRequested();
pdfDocument.Save(_outputPath);
cancellationToken.ThrowIfCancellationRequested();
Log(
"PDF WATERMARK REMOVAL COMPLETE | " +
$"Output={_outputPath}");
}
finally
{
pdfDocument?.Dispose();
}
}
private static void RemoveImageWatermarksFromPage(
Page page,
CancellationToken cancellationToken)
{
if (page is null)
{
return;
}
cancellationToken.ThrowIfCancellationRequested();
// The absorber is left writable so that Hide on its placements can change the page.
var imageAbsorber = new ImagePlacementAbsorber
{
IsReadOnlyMode = false
};
page.Accept(imageAbsorber);
cancellationToken.ThrowIfCancellationRequested();
// Null placements are dropped and the rest are copied into an array, so the indexes used in the
// loop and in the logs stay fixed.
var placements = imageAbsorber.ImagePlacements
.Where(p => p is not null)
.ToArray();
var imageCount = placements.Length;
Log(
$"IMAGE PAGE ANALYSIS | " +
$"Page={page.Number} | " +
$"Images={imageCount}");
if (imageCount == 0)
{
return;
}
// Iterate backwards so later removal does not disturb earlier indexes.
for (var placementIndex = placements.Length - 1;
placementIndex >= 0;
placementIndex--)
{
cancellationToken.ThrowIfCancellationRequested();
var placement = placements[placementIndex];
if (placement is null)
{
continue;
}
// A failure on one image is logged and the loop moves on to the next, so the page and the document
// are still saved.
try
{
if (placement.Image is null)
{
continue;
}
var isWatermarkCandidate =
IsLikelyImageWatermark(
placement,
page,
cancellationToken);
if (!isWatermarkCandidate)
{
Log(
$"IMAGE PRESERVED | " +
$"Page={page.Number} | " +
$"Index={placementIndex}");
continue;
}
Log(
$"IMAGE WATERMARK REMOVED | " +
$"Page={page.Number} | " +
$"Index={placementIndex}");
// The placement is hidden rather than deleted, so the other placements keep their positions.
placement.Hide();
}
catch (ArgumentOutOfRangeException ex)
{
// Aspose can fail on weird pseudo-images.
// Ignore failure but continue saving.
Log(
$"IMAGE PROCESSING INDEX ERROR | " +
$"Page={page.Number} | " +
$"Index={placementIndex} | " +
$"Message={ex.Message}");
}
catch (Exception ex)
{
// Aspose can sometimes throw weird image-processing errors.
// Ignore failure but continue saving.
Log(
$"IMAGE PROCESSING ERROR | " +
$"Page={page.Number} | " +
$"Index={placementIndex} | " +
$"Type={ex.GetType().Name} | " +
$"Message={ex.Message}");
}
}
}
/// <summary>
/// Returns true only for an image that covers at least 20% of the page and whose centre lies within
/// 20% of the page centre on each axis. It must also either be large and rotated diagonally, or be
/// very large. Example: on a 612x792 page, a centred 400x300 image gives width 0.654, height 0.379
/// and area 0.247. At 45 degrees it counts as a watermark, but at 0 degrees it fails the 0.55 area
/// rule.
/// </summary>
private static bool IsLikelyImageWatermark(
ImagePlacement placement,
Page page,
CancellationToken cancellationToken)
{
if (placement is null || page is null)
{
return false;
}
cancellationToken.ThrowIfCancellationRequested();
var placementRect = placement.Rectangle;
var pageRect = page.Rect;
if (placementRect is null || pageRect is null)
{
return false;
}
// Absolute values cover rectangles whose corners are given in reverse order.
var pageWidth = Math.Abs(pageRect.Width);
var pageHeight = Math.Abs(pageRect.Height);
var placementWidth = Math.Abs(placementRect.Width);
var placementHeight = Math.Abs(placementRect.Height);
// A zero-size page or image would divide by zero in the ratios below, so it is rejected here.
if (pageWidth <= 0 ||
pageHeight <= 0 ||
placementWidth <= 0 ||
placementHeight <= 0)
{
return false;
}
var pageArea = pageWidth * pageHeight;
var imageArea = placementWidth * placementHeight;
if (pageArea <= 0 || imageArea <= 0)
{
return false;
}
var widthRatio = placementWidth / pageWidth;
var heightRatio = placementHeight / pageHeight;
var areaRatio = imageArea / pageArea;
var imageCenterX =
placementRect.LLX + placementWidth / 2.0;
var imageCenterY =
placementRect.LLY + placementHeight / 2.0;
var pageCenterX =
pageRect.LLX + pageWidth / 2.0;
var pageCenterY =
pageRect.LLY + pageHeight / 2.0;
// The centre offsets are measured as a fraction of the page size, so the 0.20 limit means the
// centre may drift up to a fifth of the page width or height.
var centerOffsetXRatio =
Math.Abs(imageCenterX - pageCenterX) / pageWidth;
var centerOffsetYRatio =
Math.Abs(imageCenterY - pageCenterY) / pageHeight;
var rotation = NormalizeRotation(placement.Rotation);
var isCentered =
centerOffsetXRatio <= 0.20 &&
centerOffsetYRatio <= 0.20;
var isLarge =
widthRatio >= 0.45 &&
heightRatio >= 0.25;
var isVeryLarge =
areaRatio >= 0.55;
var isDiagonal =
IsDiagonalWatermarkRotation(rotation);
Log(
$"IMAGE CHECK | " +
$"Page={page.Number} | " +
$"Rect={placementRect.LLX:F2},{placementRect.LLY:F2}," +
$"{placementRect.URX:F2},{placementRect.URY:F2} | " +
$"WidthRatio={widthRatio:F3} | " +
$"HeightRatio={heightRatio:F3} | " +
$"AreaRatio={areaRatio:F3} | " +
$"Rotation={rotation:F2} | " +
$"Centered={isCentered} | " +
$"Large={isLarge} | " +
$"VeryLarge={isVeryLarge} | " +
$"Diagonal={isDiagonal}");
if (areaRatio < 0.20)
{
return false;
}
if (!isCentered)
{
return false;
}
if (isLarge && isDiagonal)
{
Log(
$"IMAGE WATERMARK CANDIDATE | " +
$"Page={page.Number} | " +
$"Reason=LargeCenteredDiagonal");
return true;
}
if (isVeryLarge &&
widthRatio >= 0.60 &&
heightRatio >= 0.40)
{
Log(
$"IMAGE WATERMARK CANDIDATE | " +
$"Page={page.Number} | " +
$"Reason=VeryLargeCenteredImage");
return true;
}
return false;
}
private static double NormalizeRotation(double rotation)
{
// In C#, % keeps the sign of the dividend, so -45 stays -45 here and becomes 315 below, and 720
// becomes 0.
rotation %= 360;
if (rotation < 0)
{
rotation += 360;
}
return rotation;
}
/// <summary>
/// The ±12 bands merge into the ranges 18–72, 108–162, 198–252 and 288–342. Upright and
/// quarter-turn angles such as 0, 90, 180 and 270 fall outside them.
/// </summary>
private static bool IsDiagonalWatermarkRotation(
double rotation)
{
// Common watermark angles:
// 30, 45, 60 and their mirrored quadrants.
return
IsApproximately(rotation, 30, 12) ||
IsApproximately(rotation, 45, 12) ||
IsApproximately(rotation, 60, 12) ||
IsApproximately(rotation, 120, 12) ||
IsApproximately(rotation, 135, 12) ||
IsApproximately(rotation, 150, 12) ||
IsApproximately(rotation, 210, 12) ||
IsApproximately(rotation, 225, 12) ||
IsApproximately(rotation, 240, 12) ||
IsApproximately(rotation, 300, 12) ||
IsApproximately(rotation, 315, 12) ||
IsApproximately(rotation, 330, 12);
}
private static bool IsApproximately(
double value,
double target,
double tolerance)
{
// The tolerance is inclusive, so 57 matches 45 with a tolerance of 12.
return Math.Abs(value - target) <= tolerance;
}
}
}
