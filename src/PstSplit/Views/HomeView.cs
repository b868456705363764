/*
 * Previews the file selected in FilesListView inside a WPF WebBrowser by rendering PDF pages to
 * PNG files and showing them in generated HTML, a few pages at a time. A selection change cancels
 * earlier work through _previewCts and disposes the previous Aspose document under _lazyPageLock.
 * It then rebuilds the browser and opens the new PDF, prompting for a password if it is encrypted.
 * ContinuePdfPreviewAsync renders the first batch into a scrolling shell page and waits for
 * navigation to finish. As the user nears the bottom, script in that page calls
 * PreviewScriptBridge.RequestNextPage, which runs LoadNextLazyPageBatchAsync to append more pages
 * and tell the script whether any remain.
 */
using PDF_Split_and_Merge.Models;
using PstSplit.ToolDetails;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Aspose.Pdf.Devices;
using System.Runtime.InteropServices;
using Application = System.Windows.Application;
using FileInfo = System.IO.FileInfo;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using System.Threading;

namespace PstSplit.Views
{
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Created just before each shell navigation and completed by PreviewBrowser_LoadCompleted,
        /// so ContinuePdfPreviewAsync can await the page actually loading.
        /// </summary>
        private TaskCompletionSource<bool>? _navTcs;
        private string? _excelTempDir;
        #region Fields

        /// <summary>
        /// Replaced on every selection change; each preview operation captures the token current at
        /// its start, so cancelling this source stops work for the old selection.
        /// </summary>
        private CancellationTokenSource _previewCts = new CancellationTokenSource();

        private readonly HashSet<int> _renderedSheets = new();

        /// <summary>
        /// ApplyZoomToBrowser multiplies this by _previewScale to get the browser width. It fits the
        /// preview column of the window at its starting size; the page images scale down to it.
        /// </summary>
        private const double BasePreviewWidth = 660.0;

        /// <summary>
        /// Zoom factor shared by the body zoom and the browser width in ApplyZoomToBrowser; 1.0
        /// means 100%.
        /// </summary>
        private double _previewScale = 1.0;

        #region Constructor and  Fields

        /// <summary>
        /// Collects each per-document preview folder created in ContinuePdfPreviewAsync; entries
        /// are only added here.
        /// </summary>
        private readonly List<string> _tempFiles = new();

        // Lazy page rendering state
        private const int PdfInitialBatchSize = 10;
        /// <summary>
        /// The first render shows PdfInitialBatchSize (10) pages, and each later scroll request
        /// adds this many, so a 15-page file loads as 10, 12, 14, then 15.
        /// </summary>
        private const int PdfNextBatchSize = 2;
        /// <summary>
        /// Resolution passed to the PngDevice; higher values give sharper but larger page images.
        /// </summary>
        private const int PdfPreviewDpi = 110;
        /// <summary>
        /// Document that lazy batches render from; only one is held at a time, and it is disposed
        /// by DisposeLazyDocState before a new selection replaces it.
        /// </summary>
        private Aspose.Pdf.Document? _activePdfDoc;
        /// <summary>
        /// Number of the last page rendered so far (pages are 1-based), so the next batch starts at
        /// cursor + 1; zero means nothing rendered yet.
        /// </summary>
        private int _lazyPageCursor;
        private int _lazyTotalPages;
        /// <summary>
        /// Folder holding this document's page PNGs and shell.html; the browser loads images from
        /// it through file URIs.
        /// </summary>
        private string? _lazyTempDir;
        /// <summary>
        /// "pdf" while a PDF preview is active; any other value makes LoadNextLazyPageBatchAsync
        /// render nothing.
        /// </summary>
        private string _lazyDocKind = "";
        /// <summary>
        /// Single-slot lock that keeps batch rendering and document disposal from overlapping,
        /// since both read or replace _activePdfDoc and the cursor.
        /// </summary>
        private readonly SemaphoreSlim _lazyPageLock = new(1, 1);
        /// <summary>
        /// Drops scroll requests that arrive while a batch is still in progress, so at most one
        /// LoadNextLazyPageBatchAsync call works at a time.
        /// </summary>
        private volatile bool _isLoadingNextBatch;
        private int _lazyLoadVersion;
        private readonly bool _isClosing;

        public HomeView()
        {
            InitializeComponent();
            // Every navigation re-applies zoom and completes _navTcs through this handler.
            PreviewBrowser.LoadCompleted += PreviewBrowser_LoadCompleted;
            SuppressScriptErrors(PreviewBrowser);
        }

        /// <summary>
        /// Resets the lazy state to empty: with cursor and total both zero, a late scroll request
        /// only reports that all pages are loaded. Disposal errors are swallowed so the reset
        /// always completes.
        /// </summary>
        private void DisposeLazyDocState()
        {
            try { _activePdfDoc?.Dispose(); } catch { }
            _activePdfDoc = null;
            _lazyPageCursor = 0;
            _lazyTotalPages = 0;
            _lazyDocKind = "";
        }

        #endregion

        #region Preview Browser

        /// <summary>
        /// Replaces the WebBrowser with a new instance at the same index in its parent panel, so
        /// each preview starts from a fresh document. The control must sit in a Panel; otherwise
        /// nothing changes. Any failure leaves the existing browser in place.
        /// </summary>
        private void RecreatePreviewBrowser()
        {
            try
            {
                if (PreviewBrowser.Parent is not Panel parent)
                    return;

                // Keeping the index puts the replacement at the same position in the panel's
                // layout.
                int index = parent.Children.IndexOf(PreviewBrowser);

                // Detach event BEFORE removal so old control can't fire into the new one.
                PreviewBrowser.LoadCompleted -= PreviewBrowser_LoadCompleted;

                parent.Children.Remove(PreviewBrowser);

                var newBrowser = new System.Windows.Controls.WebBrowser();
                parent.Children.Insert(index, newBrowser);

                // Later code reads PreviewBrowser, so the field must point at the inserted control
                // before any navigation.
                PreviewBrowser = newBrowser;

                // Re-attach event on the NEW control only.
                PreviewBrowser.LoadCompleted += PreviewBrowser_LoadCompleted;
                // Bridge must be rebuilt on the new control or "window.external"
                // in the shell HTML will throw when the viewer tries to request more pages.
                PreviewBrowser.ObjectForScripting = new PreviewScriptBridge(this);
                SuppressScriptErrors(PreviewBrowser);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order matters: cancel old work, wait until no batch holds the lock, dispose the old
        /// document, rebuild the browser, then start the new preview. Awaiting the lock means a
        /// render already running finishes before its document is disposed.
        /// </summary>
        private async void FilesListView_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Running operations see cancellation through the tokens they captured; the source is
            // then disposed and replaced, so the next operation gets a token that is not yet
            // cancelled.
            _previewCts.Cancel();

            _previewCts.Dispose();

            _previewCts = new CancellationTokenSource();

            var token = _previewCts.Token;

            // Release the previous lazy-render Document/temp dir
            // BEFORE rebuilding the browser, not after, and only once no batch renders from it.
            await _lazyPageLock.WaitAsync();
            DisposeLazyDocState();
            _lazyPageLock.Release();

            // Hard-recreate the WebBrowser. Handlers stay applied.
            RecreatePreviewBrowser();

            // Clearing the selection, or selecting something other than a PdfFile, leaves the
            // freshly rebuilt browser empty.
            if (FilesListView.SelectedItem is not PdfFile pdfFile)
            {
                return;
            }

            string? path = pdfFile.Path;

            FileInfo fi = new(path);

            try
            {
                // Detected content type wins over the file name; only if detection yields nothing
                // is the name's extension used, e.g. "Report.PDF" becomes "pdf".
                string? extension = MimeDetectionService.DetectFileExtension(
                    path);

                string ext;

                if (!string.IsNullOrEmpty(extension))
                {
                    ext = extension.TrimStart('.')
                                   .ToLowerInvariant();
                }
                else
                {
                    ext = Path.GetExtension(path)?
                              .TrimStart('.')
                              .ToLowerInvariant() ?? string.Empty;
                }

                // Non-PDF files get a static notice page instead of an error, and the placeholder
                // is hidden so the notice shows.
                if (ext != "pdf")
                {
                    PreviewBrowser.NavigateToString(@"
                        <html>
                        <body style='background:#1e1e1e;
                                     color:white;
                                     font-family:Segoe UI;
                                     display:flex;
                                     justify-content:center;
                                     align-items:center;
                                     height:100vh;
                                     margin:0;'>
                            <div style='text-align:center;'>
                                <h2>Preview Not Supported</h2>
                                <p>Only PDF files are supported.</p>
                            </div>
                        </body>
                        </html>");

                    PreviewPlaceholder.Visibility = Visibility.Hidden;

                    return;
                }

                await LoadPdfPreviewLazyAsync(path, token);

            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                // Errors that escape the preview loader are reported here; LoadPdfPreviewLazyAsync
                // already catches most exceptions itself.
                MessageBox.Show(
                    "Preview failed: " + ex.Message,
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void PreviewBrowser_LoadCompleted(
            object sender,
            System.Windows.Navigation.NavigationEventArgs e)
        {
            // Zoom is set on the loaded document's body, so it has to be applied again after every
            // navigation.
            ApplyZoomToBrowser();

            // Suppress any script errors that surface after navigation.
            SuppressScriptErrors(PreviewBrowser);

            // Force an extra layout/invalidate pass once the document has loaded.
            try
            {
                PreviewBrowser.InvalidateVisual();
                PreviewBrowser.UpdateLayout();
            }
            catch (Exception)
            {
                // Best-effort only - never let a cosmetic refresh bring the app down.
            }

            // TrySetResult tolerates a null or already completed source, so loads not started by
            // ContinuePdfPreviewAsync do no harm.
            _navTcs?.TrySetResult(true);
        }

        /// <summary>
        /// Sets the Silent property on the ActiveX browser behind the WPF control by reading its
        /// non-public _axIWebBrowser2 field through reflection. If the field is missing or still
        /// null it does nothing, which is why LoadCompleted calls it again once a document exists.
        /// </summary>
        private static void SuppressScriptErrors(System.Windows.Controls.WebBrowser browser)
        {
            // Safe, idempotent script-error suppression via the underlying ActiveX browser.
            try
            {
                var field = typeof(System.Windows.Controls.WebBrowser)
                    .GetField("_axIWebBrowser2",
                              System.Reflection.BindingFlags.Instance |
                              System.Reflection.BindingFlags.NonPublic);

                if (field is null) return;

                var wb = field.GetValue(browser);
                if (wb is null) return;

                // Late-bound property set on the COM object; Silent = true stops script error
                // dialogs.
                wb.GetType().InvokeMember(
                    "Silent",
                    System.Reflection.BindingFlags.SetProperty,
                    null, wb, new object[] { true });
            }
            catch
            {
                // Never let this affect app stability.
            }
        }

        /// <summary>
        /// Scales the page content and the control together: both zoom and msZoom are set so either
        /// style property the engine honours takes effect.
        /// </summary>
        private void ApplyZoomToBrowser()
        {
            try
            {
                dynamic doc = PreviewBrowser.Document;

                if (doc != null && doc.body != null)
                {
                    // Truncates to a whole percent; a scale of 1.25 gives "125%", 0.999 gives
                    // "99%".
                    int percent =
                        (int)(_previewScale * 100);

                    doc.body.style.zoom =
                        percent.ToString() + "%";

                    doc.body.style.msZoom =
                        percent.ToString() + "%";
                }

                // The width is BasePreviewWidth × scale; for example, 660 × 1.5 = 990
                // device-independent units.
                PreviewBrowser.Width =
                    BasePreviewWidth * _previewScale;
            }
            catch
            {
            }
        }

        #endregion 

        #region Lazy Page Reading File methods

        /// <summary>
        /// Opens the PDF, with a password when needed, and stores it as _activePdfDoc only if the
        /// selection has not changed meanwhile. Opening runs on a worker thread. All errors except
        /// cancellation are shown both in a message box and as an error page, and the loader is
        /// always hidden at the end.
        /// </summary>
        private async Task LoadPdfPreviewLazyAsync(string path, CancellationToken token)
        {
            try
            {
                // Do detection on the UI thread- it's quick, and keeps
                // PdfFileInfo's static state from being shared across threads.
                ShowLoader(); // Loader popup is a WPF function, must be done on UI thread
                // Only IsEncrypted is read from this object; it is disposed when the method
                // returns.
                using var pdfInfo = new Aspose.Pdf.Facades.PdfFileInfo(path);
                Aspose.Pdf.Document? openedDoc = null;
                string password = string.Empty;
                // Encrypted files loop until the document opens or the user gives up.
                if (pdfInfo.IsEncrypted)
                {

                        while (true)
                        {
                            // Hidden so the loader overlay does not sit over the password prompt.
                            HideLoader();
                            password = Microsoft.VisualBasic.Interaction.InputBox(
                                   "This PDF is password protected.\nPlease enter the password:",
                                   "Password Required",
                                   "");
                            // InputBox returns an empty string on Cancel; a blank or whitespace
                            // entry is treated the same way and ends the preview without opening
                            // anything.
                            if (string.IsNullOrWhiteSpace(password))
                                return; // user hit Cancel — leave placeholder as-is
                            try
                            {
                                ShowLoader(); // Loader popup is a WPF function, must be done on UI thread
                                // If the token is already cancelled, the task is cancelled and the
                                // await throws OperationCanceledException, which leaves the loop
                                // and is caught below.
                                await Task.Run(() =>
                                {
                                    token.ThrowIfCancellationRequested();
                                    // The document is opened on a worker thread; the field is
                                    // assigned on the UI thread after this await.
                                    openedDoc = new Aspose.Pdf.Document(path, password);
                                }, token);
                                break; // password accepted, doc is open
                            }
                            catch (Aspose.Pdf.InvalidPasswordException)
                            {
                                // Only a wrong password loops back to the prompt; any other
                                // failure leaves the loop and reaches the general handler.
                                MessageBox.Show(
                                    "Incorrect password. Please try again.",
                                    "Invalid Password",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                            }
                        }
                    
                }
                else
                {
                    await Task.Run(() =>
                    {
                        token.ThrowIfCancellationRequested();
                        openedDoc = new Aspose.Pdf.Document(path);
                    }, token);
                }

                // A selection change during the open disposes the document it opened, so it never
                // takes the place of the current selection's document.
                if (token.IsCancellationRequested)
                {
                    openedDoc?.Dispose();
                    return;
                }
                _activePdfDoc = openedDoc;

                // Shared path from here on: works for both the
                // unencrypted case above and the now-successfully-decrypted case.
                await ContinuePdfPreviewAsync(token);

            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is shown in the box; the error
                // page below shows the same text, HTML-encoded.
                MessageBox.Show(ex.ToString());
                RenderHtmlInBrowser(CreateErrorHtml(ex.ToString()));
            }
            finally
            {
                // Runs on every exit path, including a cancelled prompt, so the overlay never
                // stays up.
                HideLoader();
            }
        }

        /// <summary>
        /// Requires _activePdfDoc to be set. Prepares a fresh temp folder, renders the first batch,
        /// builds the shell page, writes it to shell.html, reads it back and navigates to that
        /// text, then waits for LoadCompleted before hiding the placeholder.
        /// </summary>
        private async Task ContinuePdfPreviewAsync(CancellationToken token)
        {
            _lazyDocKind = "pdf";
            _lazyTotalPages = _activePdfDoc!.Pages.Count;
            // Rendering starts again from page 1 for each new document.
            _lazyPageCursor = 0;

            // A GUID-named folder gives each preview its own directory, so page_N.png files from
            // different documents never collide.
            _lazyTempDir = Path.Combine(
               Path.GetTempPath(),
               "PdfPreview_" + Guid.NewGuid().ToString("N"));

            Directory.CreateDirectory(_lazyTempDir);

            _tempFiles.Add(_lazyTempDir);

            string firstBatchHtml = await RenderNextPdfPageBatchAsync(
       PdfInitialBatchSize, token);

            // A document that yields no page markup, such as one with zero pages, stops here with
            // a message and no shell.
            if (string.IsNullOrWhiteSpace(firstBatchHtml))
            {
                MessageBox.Show("No PDF pages were rendered.");
                return;
            }

            // A selection change during the first render stops before navigation, so the old
            // document's pages never replace the new browser's content.
            if (token.IsCancellationRequested)
                return;

            string shellHtml = BuildLazyPageShell(firstBatchHtml, _lazyTotalPages);

            var debugHtmlPath = Path.Combine(_lazyTempDir, "shell.html");

            await File.WriteAllTextAsync(
                debugHtmlPath,
                shellHtml,
                Encoding.UTF8,
                token);

            if (!File.Exists(debugHtmlPath))
            {
                MessageBox.Show("Shell HTML was not created.");
                return;
            }

            // Created before navigating so the LoadCompleted triggered by NavigateToString finds
            // it and completes it.
            _navTcs = new TaskCompletionSource<bool>();

            string debugHtml = await File.ReadAllTextAsync(
                debugHtmlPath,
                Encoding.UTF8,
                token);

            // The shell is passed as a string, while its img tags use absolute file URIs, so the
            // page images still load from the temp folder.
            PreviewBrowser.NavigateToString(debugHtml);

            // Completes when LoadCompleted fires for this navigation.
            await _navTcs.Task;

            PreviewPlaceholder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Dispatcher.Invoke lets this be called from any thread; the browser is hidden while the
        /// overlay shows.
        /// </summary>
        private void ShowLoader()
        {
            Dispatcher.Invoke(() =>
            {
                LoadingOverlay.Visibility = Visibility.Visible;
                PreviewBrowser.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Renders pages cursor + 1 through cursor + batchSize, capped at the total, to PNG files
        /// and returns their page markup. With cursor 10, total 11 and size 2, only page 11 is
        /// rendered and the cursor becomes 11. Returns "" when no document is open or no pages
        /// remain. Holding _lazyPageLock for the whole call keeps the document from being disposed
        /// mid-render.
        /// </summary>
        private async Task<string> RenderNextPdfPageBatchAsync(
     int batchSize,
     CancellationToken token)
        {
            // Waiting with the token means a cancelled selection stops a queued batch before it
            // ever takes the lock.
            await _lazyPageLock.WaitAsync(token);
            try
            {
                if (_activePdfDoc is null || _lazyTempDir is null)
                    return "";

                int startPage = _lazyPageCursor + 1;
                int endPage = Math.Min(_lazyTotalPages, _lazyPageCursor + batchSize);

                if (startPage > endPage)
                    return "";

                StringBuilder sb = new();

                // Rasterising runs on a worker thread, so scrolling stays responsive; the cursor
                // is updated after the await, back on the calling context.
                await Task.Run(() =>
                {
                    var device = new PngDevice(
                        new Resolution(PdfPreviewDpi));

                    for (int pageNo = startPage; pageNo <= endPage; pageNo++)
                    {
                        token.ThrowIfCancellationRequested();

                        // Aspose page collections are 1-based; numbers outside 1..Count are
                        // skipped.
                        if (pageNo < 1 || pageNo > _activePdfDoc.Pages.Count)
                            continue;

                        string pngPath = Path.Combine(
                            _lazyTempDir,
                            $"page_{pageNo}.png");

                        // The stream is closed before the file is checked and referenced, so the
                        // image is fully written when the browser requests it.
                        using (var fs = new FileStream(
                            pngPath,
                            FileMode.Create,
                            FileAccess.Write))
                        {
                            device.Process(
                                _activePdfDoc.Pages[pageNo],
                                fs);
                        }

                        // Only pages whose PNG exists get markup, so a page that failed to produce
                        // a file is left out of the batch.
                        if (File.Exists(pngPath))
                        {
                            string uri = new Uri(pngPath).AbsoluteUri;

                            sb.Append(AddPage(
                                $"<div class='image-page'><img loading='lazy' src='{uri}' /></div>",
                                pageNo,
                                _lazyTotalPages));
                        }
                    }
                }, token);

                // The cursor moves to endPage even when pages were skipped, so the same pages are
                // never requested twice.
                _lazyPageCursor = endPage;
                return sb.ToString();
            }
            finally
            {
                _lazyPageLock.Release();
            }
        }

        private string BuildLazyPageShell(string initialBatchHtml, int totalPages)
        {
            // The page works in a loop with C#: scroll, resize and a 250 ms timer call
            // requestMore. When the view is within 900 px of the bottom, it calls
            // window.external.RequestNextPage on PreviewScriptBridge. C# appends pages and then
            // calls __onBatchAppended to check again, or __onAllPagesLoaded to stop and show the
            // end marker. The loading flag keeps one request in flight at a time.
            return $@"
                <html>
                <head>
                <meta charset='utf-8'/>
                <meta http-equiv='X-UA-Compatible' content='IE=edge'/>
                <style>
                {PageViewerCss()}
                </style>
                </head>
                <body>
                <div class='viewer' id='viewer'>
                {initialBatchHtml}
                </div>
                <div id='endOfDoc' style='display:none;text-align:center;color:#94a3b8;font-family:Segoe UI;padding:20px;'>End of document</div>
                <script>
                (function() {{
                    // Plain scroll/resize polling instead of IntersectionObserver - the WebBrowser
                    // control can run in an older IE document mode where that API doesn't exist,
                    // which used to silently break lazy loading (and could pop a script error).
                    var loading = false;
                    var done = false;
                    var THRESHOLD_PX = 900;

                    function nearBottom() {{
                        var scrollBottom = (window.pageYOffset || document.documentElement.scrollTop || 0) + window.innerHeight;
                        var docHeight = Math.max(
                            document.body.scrollHeight, document.documentElement.scrollHeight,
                            document.body.offsetHeight, document.documentElement.offsetHeight);
                        return scrollBottom >= (docHeight - THRESHOLD_PX);
                    }}

                    function requestMore() {{
                        if (loading || done) return;
                        if (!nearBottom()) return;
                        loading = true;
                        try {{ window.external.RequestNextPage(); }} catch (e) {{ loading = false; }}
                    }}

                    // Called from C# after a batch is appended: clears the in-flight flag and
                    // immediately re-checks, so if the newly added pages still don't fill the
                    // viewport (e.g. a very short page, or a tall monitor) we keep loading
                    // automatically instead of waiting for the user to nudge the scrollbar.
                    window.__onBatchAppended = function() {{
                        loading = false;
                        requestMore();
                    }};

                    window.__onAllPagesLoaded = function() {{
                        loading = false;
                        done = true;
                        var el = document.getElementById('endOfDoc');
                        if (el) el.style.display = 'block';
                    }};

                    window.addEventListener('scroll', requestMore, {{ passive: true }});
                    window.addEventListener('resize', requestMore);

                    // Kick things off in case the initial batch doesn't fill the viewport at all.
                    setTimeout(requestMore, 250);
                }})();
                </script>
                </body>
                </html>";
        }

        /// <summary>
        /// Navigates to the given markup and hides the placeholder. Empty or whitespace input
        /// throws, and the catch swallows it, so nothing changes on screen in that case.
        /// </summary>
        private void RenderHtmlInBrowser(string? html)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(html))
                {
                    throw new InvalidOperationException(
                        "Document produced no preview content.");
                }

                PreviewBrowser.NavigateToString(html);

                PreviewPlaceholder.Visibility = Visibility.Hidden;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The message is HTML-encoded, so exception text containing angle brackets or ampersands
        /// shows as plain text instead of breaking the markup.
        /// </summary>
        private static string CreateErrorHtml(string message)
        {
            var errorHtml = @"
                <!DOCTYPE html>
                <html>
                <head>
                <meta charset='utf-8'/>
                <style>
                body{
                    font-family:Segoe UI;
                    display:flex;
                    justify-content:center;
                    align-items:center;
                    height:100vh;
                    background:#f7f7f7;
                    margin:0;
                }
                .box{
                    background:white;
                    padding:30px;
                    border-radius:10px;
                    box-shadow:0 2px 10px rgba(0,0,0,.15);
                    max-width:500px;
                    text-align:center;
                }
                h2{color:#c62828;}
                p{color:#555;}
                </style>
                </head>
                <body>
                <div class='box'>
                <h2>Preview Not Available</h2>
                <p>" + WebUtility.HtmlEncode(message) + @"</p>
                </div>
                </body>
                </html>";
            return errorHtml;
        }

        /// <summary>
        /// Counterpart of ShowLoader: collapses the overlay and shows the browser again, from any
        /// thread.
        /// </summary>
        private void HideLoader()
        {
            Dispatcher.Invoke(() =>
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
                PreviewBrowser.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Wraps one page's content in a card with a corner label followed by a separator. The
        /// label is "Page 3 / 12" when a total is given, or just "Page 3" when totalPages is zero
        /// or less.
        /// </summary>
        private string AddPage(string? content, int pageNo, int totalPages = 0) //Sets the page layout style
        {
            try
            {
                string pageLabel = totalPages > 0
                ? $"Page {pageNo} / {totalPages}"
                : $"Page {pageNo}";
                return $@"
                    <div class='page'>
                        <div class='page-number'>{pageLabel}</div>
                        {content}
                    </div>
                    <div class='splitter'></div>";

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Styles for both the shell and pages appended later, since those pages reuse the same
        /// classes. The max-width rule on .image-page img shrinks page images to fit the browser
        /// width.
        /// </summary>
        private static string PageViewerCss()
        {
            return @"
            html,body { margin:0; padding:0; background:#eef1f6; font-family:'Segoe UI', Arial, sans-serif; overflow-y:auto; scroll-behavior:smooth; color:#222; }
            .viewer { display:flex; flex-direction:column; align-items:center; padding:40px 0; gap:18px; }
            .page { width:max-content; min-width:100%; overflow:hidden; background:#fff; border-radius:12px; border:1px solid #e6eaf0; box-shadow:0 6px 20px rgba(0,0,0,0.10); position:relative; display:block; box-sizing:border-box; margin:0 auto; }
            .page:hover { transform: translateY(-2px); box-shadow: 0 10px 28px rgba(0,0,0,0.12); }
            .page-number { position:absolute; top:10px; right:12px; background:rgba(0,0,0,0.7); color:#fff; font-size:11px; padding:4px 10px; border-radius:20px; z-index:10; }
            .splitter { width: 900px; height: 18px; display: flex; justify-content: center; align-items: center; }
            .splitter::before { content: ''; width: 80%; height: 2px; background: linear-gradient(to right, transparent, #9aa4b2, transparent); }
            .image-page { display:flex; justify-content:center; align-items:center; padding:20px; }
            .image-page img { max-width:100%; height:auto; border-radius:10px; box-shadow:0 8px 20px rgba(0,0,0,0.12); background:white; }
            ::-webkit-scrollbar { width:10px; }
            ::-webkit-scrollbar-thumb { background:#c1c7d0; border-radius:10px; }";
        }

        /// <summary>
        /// Handles one scroll request from the shell: renders the next small batch, appends it, and
        /// tells the script whether more pages remain. The token is taken from the current
        /// _previewCts at the start, so a later selection change cancels this batch and its HTML is
        /// never appended to the new document.
        /// </summary>
        public async Task LoadNextLazyPageBatchAsync()
        {
            // Block new work during teardown so we don't spawn a render/InvokeScript
            // against a browser that's about to go away.
            if (_isClosing) return;
            if (_isLoadingNextBatch) return;
            _isLoadingNextBatch = true;

            int versionAtStart = _lazyLoadVersion;
            var token = _previewCts.Token;

            try
            {
                // Covers a request after the last page and a request after DisposeLazyDocState
                // reset both counters to zero.
                if (_lazyPageCursor >= _lazyTotalPages)
                {
                    NotifyBrowserNoMorePages();
                    return;
                }

                string batchHtml = _lazyDocKind == "pdf"
                    ? await RenderNextPdfPageBatchAsync(PdfNextBatchSize, token)
                    : "";

                // A result rendered for a selection that has since changed is dropped here rather
                // than appended.
                if (token.IsCancellationRequested) return;

                if (!string.IsNullOrEmpty(batchHtml))
                    AppendHtmlToBrowser(batchHtml);

                // When this batch reached the last page, the script is told to stop instead of
                // being asked to re-check.
                if (_lazyPageCursor >= _lazyTotalPages)
                {
                    NotifyBrowserNoMorePages();
                    return;
                }

                // Let the browser immediately re-evaluate whether it's still near the bottom;
                // if the newly added pages don't fill the viewport, this keeps the next batch
                // coming without requiring the user to scroll slightly.
                NotifyBrowserBatchAppended();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                // Errors end this request quietly; the finally clears the flag, so a later scroll
                // can try again.
                return;
            }
            finally
            {
                // Cleared on every path, or no further batches could ever load.
                _isLoadingNextBatch = false;
            }
        }

        /// <summary>
        /// Calls the shell's __onAllPagesLoaded, which stops further requests and shows "End of
        /// document"; failures, such as no shell loaded, are ignored.
        /// </summary>
        private void NotifyBrowserNoMorePages()
        {
            try
            {
                PreviewBrowser.InvokeScript("__onAllPagesLoaded");
            }
            catch { }
        }

        /// <summary>
        /// Calls the shell's __onBatchAppended so it clears its in-flight flag and checks again
        /// whether to request more.
        /// </summary>
        private void NotifyBrowserBatchAppended()
        {
            try
            {
                PreviewBrowser.InvokeScript("__onBatchAppended");
            }
            catch { }
        }

        /// <summary>
        /// "beforeend" adds the fragment after the last page inside #viewer, which keeps it above
        /// the endOfDoc marker outside that div. If there is no document or no viewer element, the
        /// fragment is dropped.
        /// </summary>
        private void AppendHtmlToBrowser(string htmlFragment)
        {
            try
            {
                // MSHTML gives us access to the live document via dynamic dispatch.
                // insertAdjacentHTML appends into the viewer container created by the shell.
                dynamic doc = PreviewBrowser.Document;

                dynamic viewer = doc?.getElementById("viewer");

                if (doc is null || viewer is null)
                    return;

                viewer.insertAdjacentHTML("beforeend", htmlFragment);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ComVisible is required for the object set as ObjectForScripting to be reachable from
        /// script through window.external.
        /// </summary>
        [ComVisible(true)]
        public class PreviewScriptBridge
        {
            private readonly HomeView _owner;

            public PreviewScriptBridge(HomeView owner)
            {
                _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            // Called from JavaScript in the lazy-loaded preview shell.
            // Intentionally never throws back into the WebBrowser.
            public void RequestNextPage()
            {
                try
                {
                    // Hands the request to the UI thread, where the browser and lazy state are
                    // used; Invoke returns once the async lambda yields, so the script call does
                    // not wait for the whole render.
                    Application.Current?.Dispatcher.Invoke(async () =>
                    {
                        await _owner.LoadNextLazyPageBatchAsync();
                    });
                }
                catch (Exception)
                {
                }
            }
        }

    #endregion

        #endregion
    }
}
