/*
 * Renders the home page of the sync UI: a status card with the current sync state, last and next
 * run times, the exchange folder path, file statistics and message, a form with three sync
 * buttons, and a box with the latest log. ExecuteAsync writes fixed HTML with WriteLiteral and
 * splices in IndexModel values with Write, so the first paint reflects the model at request time.
 * The embedded script then keeps the same elements current by polling /api/status,
 * /api/exchange-folder/stats and /api/log. It also holds force and resync submissions behind a
 * confirmation dialog before they are posted.
 */
#pragma warning disable 1591

namespace rclone_sync_ui.Pages
{
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc.RazorPages;

    /// <summary>
    /// Page class whose Model is IndexModel. The element ids written here are what the embedded
    /// script looks up, so renaming one in the markup breaks the matching live update.
    /// </summary>
    internal sealed class Pages_Index : Page
    {
        /// <summary>
        /// Emits the page in one pass, alternating literal markup and model values. The order of
        /// calls is the order of the HTML, so moving a Write moves its output into a different tag
        /// or attribute.
        /// </summary>
        public override Task ExecuteAsync()
        {
            // The script overwrites the syncStatus element from /api/status every 300 ms, but only
            // when the response has a non-empty status. An empty value keeps whatever text was
            // shown before.
            WriteLiteral("""

            <h1>Главная</h1>

            <div class="card">

                <p>
                    Статус:
                    <strong id="syncStatus">

            """);
            // While a run is in progress, the model's Status text is replaced by a fixed
            // in-progress label. Write HTML-encodes the string.
            Write(Model.IsRunning ? "⌛ Синхронизация..." : Model.Status);
            WriteLiteral("""

                    </strong>
                </p>

                <p>
                    Последняя успешная синхронизация:
                    <strong id="lastRun">

            """);
            // A null LastRun prints the fallback text; otherwise it prints day, month, four-digit
            // year and 24-hour time with seconds. After the first poll, the script replaces this
            // with the browser's toLocaleString output, so the format switches from the server
            // pattern to the locale style.
            Write(Model.LastRun?.ToString("dd.MM.yyyy HH:mm:ss") ?? "ещё не выполнялась");
            WriteLiteral("""

                    </strong>
                </p>

                <p>
                    Следующая синхронизация:
                    <strong id="nextRun">

            """);
            // Uses the same null fallback and format as the last run. The script also stores the
            // polled next-run time in nextRunAt to drive the countdown.
            Write(Model.NextRun?.ToString("dd.MM.yyyy HH:mm:ss") ?? "не известно");
            // The empty nextRunCountdown span is filled every second with the minutes and seconds
            // left. For example, 125400 ms gives 125 s, shown as 02:05. A time already passed is
            // clamped to 0 and shows 00:00, and minutes are not capped, so three hours shows
            // 180:00. The span stays empty while nextRunAt is null.
            WriteLiteral("""

                    </strong>
                    <span id="nextRunCountdown"
                          class="muted"></span>
                </p>

                <p>
                    Папка обмена:
                    <strong id="exchangePath"
                            class="path-value">

            """);
            // The path and file statistics are refreshed every 5 s from
            // /api/exchange-folder/stats, and the script substitutes its own fallback texts when
            // the response fields are empty. The exchangeStatsRefreshing flag skips a poll while
            // the previous one is still pending, and it is reset in finally even when the fetch
            // fails.
            Write(Model.ExchangeFolderStats.FolderPathText);
            WriteLiteral("""

                    </strong>
                </p>

                <p>
                    Файлов в папке обмена:
                    <strong id="exchangeStats">

            """);
            // Encoded like the other values; the script later fills the same element from the
            // response's displayText.
            Write(Model.ExchangeFolderStats.DisplayText);
            WriteLiteral("""

                    </strong>
                </p>

                <p id="exchangeFolderMessage"
                   class="muted"
            """);
            // The message paragraph starts hidden when the message is null, empty or whitespace.
            // The script applies the same rule to the polled message and shows the paragraph only
            // when it is non-empty.
            if (string.IsNullOrWhiteSpace(Model.ExchangeFolderStats.Message))
            {
                // This is written before the closing bracket that follows, so it lands inside the
                // still-open p tag as an attribute.
                WriteLiteral(" hidden=\"hidden\"");
            }
            WriteLiteral(">\n        ");
            // The message is written even when blank, so the paragraph always exists for the
            // script to fill.
            Write(Model.ExchangeFolderStats.Message);
            // Every button in this form carries data-sync-button and submits its value, normal,
            // force or resync, as the mode field. The script reads that value to decide which
            // submissions need confirmation.
            WriteLiteral("""

                </p>

                <form method="post" id="syncActionsForm" class="sync-actions">


            """);
            // Emits the antiforgery hidden input inside the form so the post carries the token.
            // The helper returns markup, which is written without encoding.
            Write(Html.AntiForgeryToken());
            WriteLiteral("""


                    <button id="syncButton"
                            type="submit"
                            name="mode"
                            value="normal"
                            data-sync-button

            """);
            // Writes a bare disabled attribute into the open button tag while a run is active. The
            // script then sets disabled on all data-sync-button elements from the running flag of
            // each status poll, so the buttons re-enable without a reload.
            Write(Model.IsRunning ? "disabled" : "");
            WriteLiteral("""
            >
                        Синхронизировать сейчас
                    </button>

                    <button id="forceButton"
                            type="submit"
                            name="mode"
                            value="force"
                            class="button-warning"
                            data-sync-button

            """);
            // Same disabled rule as the normal button. Force is one of the two modes the script
            // treats as dangerous.
            Write(Model.IsRunning ? "disabled" : "");
            WriteLiteral("""
            >
                        Force
                    </button>

                    <button id="resyncButton"
                            type="submit"
                            name="mode"
                            value="resync"
                            class="button-danger"
                            data-sync-button

            """);
            // Resync is the other dangerous mode; its submission is held until the dialog's
            // confirm button is pressed.
            Write(Model.IsRunning ? "disabled" : "");
            // The log box gets the model's log text now, and the script fetches /api/log each
            // second, replacing textContent only when the text changed. The view counts as at the
            // bottom when less than 20 pixels of scroll remain, and only then does it scroll to
            // the new end after 10 ms, so a user reading older lines is not pulled down. A one-off
            // 100 ms timer also scrolls the initial content to its end.
            WriteLiteral("""
            >
                        Resync
                    </button>

                </form>

            </div>

            <div class="card" style="margin-top:20px;">

                <h3>Последний лог</h3>

                <div id="logBox"
                     class="log-box">
            """);
            // Write HTML-encodes the log, and the script assigns textContent, so log lines are
            // never parsed as markup.
            Write(Model.LogText);
            // The submit handler blocks a force or resync submission, remembers the button and
            // shows the dialog. Yes sets dangerousSubmitConfirmed and copies the button before
            // hideDangerConfirm clears it, then calls requestSubmit with that button. This raises
            // submit again; the handler sees the flag, resets it and lets the post through with
            // the right mode. No hides the dialog and drops the pending button. Every poller also
            // runs once immediately besides its interval.
            WriteLiteral("""
            </div>

            </div>

            <div id="dangerConfirm"
                 class="confirm-overlay"
                 hidden>

                <div class="confirm-dialog"
                     role="dialog"
                     aria-modal="true"
                     aria-labelledby="dangerConfirmTitle">

                    <h3 id="dangerConfirmTitle">
                        Подтвердите действие
                    </h3>

                    <p>
                        При неправильном использовании это может привести к потери данных
                    </p>

                    <div class="confirm-actions">

                        <button id="dangerConfirmYes"
                                type="button"
                                class="button-danger">
                            Да
                        </button>

                        <button id="dangerConfirmNo"
                                type="button"
                                class="button-secondary">
                            Нет
                        </button>

                    </div>

                </div>

            </div>

            <script>

                let exchangeStatsRefreshing = false;
                let dangerousSubmitConfirmed = false;
                let pendingDangerousSubmitter = null;
                let nextRunAt = null;

                function formatCountdown(milliseconds) {

                    const totalSeconds =
                        Math.max(
                            0,
                            Math.floor(milliseconds / 1000));

                    const minutes =
                        Math.floor(totalSeconds / 60);

                    const seconds =
                        totalSeconds % 60;

                    return `${minutes.toString().padStart(2, '0')}:${seconds.toString().padStart(2, '0')}`;
                }

                function updateNextRunCountdown() {

                    const countdown =
                        document.getElementById('nextRunCountdown');

                    if (!countdown)
                        return;

                    if (!nextRunAt) {

                        countdown.innerText = '';
                        return;
                    }

                    countdown.innerText =
                        `через ${formatCountdown(nextRunAt.getTime() - Date.now())}`;
                }

                function isDangerousMode(mode) {

                    return mode === 'force'
                        || mode === 'resync';
                }

                function showDangerConfirm(submitter) {

                    pendingDangerousSubmitter =
                        submitter;

                    const confirm =
                        document.getElementById('dangerConfirm');

                    const yesButton =
                        document.getElementById('dangerConfirmYes');

                    confirm.hidden = false;
                    yesButton.focus();
                }

                function hideDangerConfirm() {

                    const confirm =
                        document.getElementById('dangerConfirm');

                    confirm.hidden = true;
                    pendingDangerousSubmitter = null;
                }

                async function refreshStatus() {

                    try {

                        const response =
                            await fetch('/api/status');

                        if (!response.ok)
                            return;

                        const data =
                            await response.json();

                        const status =
                            document.getElementById('syncStatus');

                        const lastRun =
                            document.getElementById('lastRun');

                        const nextRun =
                            document.getElementById('nextRun');

                        const buttons =
                            document.querySelectorAll('[data-sync-button]');

                        if (data.lastRun) {

                            const date =
                                new Date(data.lastRun);

                            lastRun.innerText =
                                date.toLocaleString();

                        } else {

                            lastRun.innerText =
                                'ещё не выполнялась';
                        }

                        if (data.nextRun) {

                            const date =
                                new Date(data.nextRun);

                            nextRunAt =
                                date;

                            nextRun.innerText =
                                date.toLocaleString();

                            updateNextRunCountdown();

                        } else {

                            nextRunAt = null;

                            nextRun.innerText =
                                'не известно';

                            updateNextRunCountdown();
                        }


                        if (data.status) {

                            status.innerText =
                                data.status;
                        }

                        if (data.running) {

                            buttons.forEach(button => {

                                button.disabled = true;
                            });

                        } else {

                            buttons.forEach(button => {

                                button.disabled = false;
                            });
                        }
                    }
                    catch (e) {

                        console.error(e);
                    }
                }



                async function refreshExchangeFolderStats() {

                    if (exchangeStatsRefreshing)
                        return;

                    exchangeStatsRefreshing = true;

                    try {

                        const response =
                            await fetch(
                                '/api/exchange-folder/stats',
                                {
                                    cache: 'no-store'
                                });

                        if (!response.ok)
                            return;

                        const data =
                            await response.json();

                        const exchangeStats =
                            document.getElementById('exchangeStats');

                        const exchangePath =
                            document.getElementById('exchangePath');

                        const message =
                            document.getElementById('exchangeFolderMessage');

                        exchangeStats.innerText =
                            data.displayText || 'не известно';

                        exchangePath.innerText =
                            data.folderPathText || 'не настроена';

                        if (data.message) {

                            message.innerText =
                                data.message;

                            message.hidden = false;

                        } else {

                            message.innerText = '';
                            message.hidden = true;
                        }
                    }
                    catch (e) {

                        console.error(e);
                    }
                    finally {

                        exchangeStatsRefreshing = false;
                    }
                }



                async function refreshLog() {

                    try {

                        const response =
                            await fetch('/api/log');

                        if (!response.ok)
                            return;

                        const text =
                            await response.text();

                        const el =
                            document.getElementById('logBox');

                        if (!el)
                            return;

                        const wasAtBottom =
                            Math.abs(
                                el.scrollHeight
                                - el.clientHeight
                                - el.scrollTop) < 20;

                        if (el.textContent !== text) {

                            el.textContent = text;

                            if (wasAtBottom) {

                                setTimeout(() => {

                                    el.scrollTop =
                                        el.scrollHeight;

                                }, 10);
                            }
                        }
                    }
                    catch (e) {

                        console.error(e);
                    }
                }




                setInterval(refreshStatus, 300);

                setInterval(updateNextRunCountdown, 1000);

                setInterval(refreshExchangeFolderStats, 5000);

                setInterval(refreshLog, 1000);

                refreshStatus();

                refreshExchangeFolderStats();

                refreshLog();

                const syncActionsForm =
                    document.getElementById('syncActionsForm');

                if (syncActionsForm) {

                    syncActionsForm.addEventListener(
                        'submit',
                        event => {

                            const submitter =
                                event.submitter
                                || document.activeElement;

                            const mode =
                                submitter?.value;

                            if (!isDangerousMode(mode)
                                || dangerousSubmitConfirmed) {

                                dangerousSubmitConfirmed = false;
                                return;
                            }

                            event.preventDefault();
                            showDangerConfirm(submitter);
                        });
                }

                const dangerConfirmYes =
                    document.getElementById('dangerConfirmYes');

                const dangerConfirmNo =
                    document.getElementById('dangerConfirmNo');

                if (dangerConfirmYes) {

                    dangerConfirmYes.addEventListener(
                        'click',
                        () => {

                            if (!syncActionsForm
                                || !pendingDangerousSubmitter) {

                                hideDangerConfirm();
                                return;
                            }

                            dangerousSubmitConfirmed = true;

                            const submitter =
                                pendingDangerousSubmitter;

                            hideDangerConfirm();
                            syncActionsForm.requestSubmit(submitter);
                        });
                }

                if (dangerConfirmNo) {

                    dangerConfirmNo.addEventListener(
                        'click',
                        hideDangerConfirm);
                }

                setTimeout(() => {

                    const el =
                        document.getElementById('logBox');

                    if (el) {

                        el.scrollTop =
                            el.scrollHeight;
                    }

                }, 100);

            </script>

            """);
            // All output is written synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// These properties are filled by the framework's property injection before rendering. Of
        /// them, only Html is used by this page, for the antiforgery token.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to IndexModel so the helper sees the page model as its model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<IndexModel> Html { get; private set; }
        /// <summary>
        /// Requires PageContext to be set; with a null PageContext this is null, and reading Model
        /// would throw.
        /// </summary>
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<IndexModel> ViewData => (global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<IndexModel>)PageContext?.ViewData;
        /// <summary>
        /// The IndexModel that every Write above reads; it is fetched again through ViewData on
        /// each access.
        /// </summary>
        public IndexModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
