/*
 * Pairs a total with a page amount; the constructor sets both, and both stay writable afterwards.
 */
namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels
{
    public class PageModel
    {

        public PageModel(int total, int pageAmount) {
            Total = total;
            PageAmount = pageAmount;
        }
        public int Total { get; set; }
        public int PageAmount { get; set; }
    }
}
