/*
 * Page model whose only GET handler does nothing and holds no state.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rclone_sync_ui.Services;

namespace rclone_sync_ui.Pages;

public class _ViewStartModel : PageModel
{
    public void OnGet()
    {
    }
}
