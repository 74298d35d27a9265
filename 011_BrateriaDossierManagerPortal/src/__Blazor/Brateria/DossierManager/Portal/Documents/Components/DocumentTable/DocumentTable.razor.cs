/*
 * Renders a document list as a Table of DocumentListItemViewModel rows, followed by the dialogs,
 * toast host, export host and PDF preview popup that the rows can open. The table's header, body
 * and footer are passed as render fragments that read this component's fields on each render.
 * OrderByFieldName and OrderAscending drive the sort arrows, CutMode disables checkboxes and hides
 * menus, and Similars with _elasticEnabled switches what the file-name cell shows. Each row's
 * action menu is picked by removal and error state, then narrowed by AuthorizeView role lists and
 * by the document's DocumentState. Clicks call handler methods on this component, and the boolean
 * _show fields and captured dialog references they use are the ones passed to the sibling
 * components here.
 */
#pragma warning disable CS1591

namespace __Blazor.Brateria.DossierManager.Portal.Documents.Components.DocumentTable
{
    #pragma warning disable 219
    /// <summary>
    /// Holds one static generic helper that builds the Table component for a chosen item type, so
    /// BuildRenderTree can create the table with its many parameters through a single call.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Takes the builder, a sequence number for the component and a sequence number before each
        /// value. BuildRenderTree passes 6 for the component, then 7 for Items, 8 for
        /// NoDataMessage, 9 for IsLoading, 12 for CutMode, 13 for SelectedItems, 14 for
        /// OnRowClicked, 15 for the header, 125 for the body and 632 for the footer. The parameters
        /// are written to the tree in that same order.
        /// </summary>
        public static void CreateTable_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, global::System.Boolean __arg3, int __seq4, global::System.Boolean __arg4, int __seq5, global::System.Boolean __arg5, int __seq6, global::System.Collections.Generic.IReadOnlyList<global::Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentListItemViewModel> __arg6, int __seq7, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Int32> __arg7, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment __arg8, int __seq9, global::Microsoft.AspNetCore.Components.RenderFragment<global::System.Tuple<global::System.Int32, TItem>> __arg9, int __seq10, global::Microsoft.AspNetCore.Components.RenderFragment __arg10) 
        {
        // Opening the component with a constant sequence number fixes the Table's place in the
        // render tree, so Blazor's diff keeps the same Table instance across renders and only
        // updates its parameters.
        __builder.OpenComponent<global::Brateria.DossierManager.Portal.Common.Components.Table.Table<TItem>>(seq);
        __builder.AddComponentParameter(__seq0, "Items", __arg0);
        // NoDataMessage is typed object here, so any value the caller passes is handed on to the
        // Table unchanged under that name.
        __builder.AddComponentParameter(__seq1, "NoDataMessage", __arg1);
        __builder.AddComponentParameter(__seq2, "IsLoading", __arg2);
        __builder.AddComponentParameter(__seq5, "CutMode", __arg5);
        // SelectedItems is always an IReadOnlyList of DocumentListItemViewModel, whatever TItem
        // is, so the selection list keeps the view-model type even for a different item type.
        __builder.AddComponentParameter(__seq6, "SelectedItems", __arg6);
        // OnRowClicked carries an int, so the Table reports the clicked row as a number and not as
        // the item; BuildRenderTree binds HandleRowClicked to it.
        __builder.AddComponentParameter(__seq7, "OnRowClicked", __arg7);
        __builder.AddComponentParameter(__seq8, "TableHeader", __arg8);
        // TableBody is a fragment over Tuple<int, TItem>, so the Table calls it once per item with
        // an int beside the item. The row fragment below uses that int for the shown row number
        // and the similarity-score check.
        __builder.AddComponentParameter(__seq9, "TableBody", __arg9);
        __builder.AddComponentParameter(__seq10, "TableFooter", __arg10);
        // Closes the Table that OpenComponent started; every parameter above must be added between
        // these two calls, or Blazor rejects the tree.
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 219
}
namespace Brateria.DossierManager.Portal.Documents.Components
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Linq;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Authorization;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Brateria.DossierManager.Portal.ComponentLibrary;
    using global::Brateria.DossierManager.Portal.Core.Constants;
    using global::Brateria.DossierManager.Portal.Core.Documents.ViewModels;
    using global::Brateria.DossierManager.Portal.Core.Extensions;

    public partial class DocumentTable<TActionBar> : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
       where TActionBar : DocumentTableActionBarBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds all markup on every render. It emits an outer table-wrapper div, an overlay
        /// container holding the Table, and then eight sibling components for dialogs, the toast,
        /// the export host and the preview popup. Sequence numbers are literal constants tied to
        /// each place in the markup. Loops below reuse the same numbers on every pass, which Blazor
        /// allows for repeated content. Giving two places the same number would make the diff match
        /// the wrong frames between renders.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // This wrapper and the overlay container opened next stay open until the two
            // CloseElement calls after the Table, so the Table sits two divs deep and the dialogs
            // come after the wrapper.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "table-wrapper");
            __builder.AddAttribute(2, "b-llpnwasrrm");
            // The Table inside this container is built through TypeInference.CreateTable_0. It
            // receives _documents as items, a fixed Dutch no-data message, IsLoading, CutMode, the
            // list returned by GetSelectedDocumentsForView() and HandleRowClicked as the row-click
            // callback. GetSelectedDocumentsForView() is called on every render, so the Table
            // always gets the selection as it stands at that moment.
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "table-overlay-container collapse_seperate");
            __builder.AddAttribute(5, "b-llpnwasrrm");
            // CutMode is passed on, so the table greys out the rows that are not being cut.
            __Blazor.Brateria.DossierManager.Portal.Documents.Components.DocumentTable.TypeInference.CreateTable_0<DocumentListItemViewModel>(__builder, 6, 7,
                _documents, 8,
                "Nog geen documenten aanwezig...", 9,
                IsLoading, 10,
                true, 11,
                true, 12,
                CutMode, 13,
                GetSelectedDocumentsForView(), 14,
                EventCallback.Factory.Create<int>(this, HandleRowClicked), 15,
                (__builder2) => {
                    // The header fragment runs each time the Table renders its header. It reads
                    // OrderByFieldName, OrderAscending and _pageDocumentsSelected at that moment,
                    // so the arrows and the select-all box follow state changed by the click
                    // handlers. The first header cell holds the select-all checkbox.
                    __builder2.OpenElement(16, "th");
                    __builder2.AddAttribute(17, "scope", "col");
                    __builder2.AddAttribute(18, "b-llpnwasrrm");
                    __builder2.OpenElement(19, "input");
                    __builder2.AddAttribute(20, "class", "form-check-input");
                    __builder2.AddAttribute(21, "aria-label", "Selecteer alle documenten");
                    // Passing the CutMode boolean to disabled makes Blazor write the attribute
                    // when it is true and leave it out when it is false. While cutting, the
                    // select-all box cannot be changed.
                    __builder2.AddAttribute(22, "disabled", CutMode);
                    __builder2.AddAttribute(23, "type", "checkbox");
                    // The change event goes to CheckPageDocuments, while the box's checked state
                    // is written one way from _pageDocumentsSelected on each render. The handler
                    // and that field together decide what the box shows.
                    __builder2.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckPageDocuments));
                    __builder2.AddAttribute(25, "checked", _pageDocumentsSelected);
                    __builder2.AddAttribute(26, "b-llpnwasrrm");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(27, "\r\n\t\t\t\t");
                    // Doc nr is plain markup with no click handler, like the Subset, Status and
                    // empty headers further on, so those columns cannot be sorted from the header.
                    __builder2.AddMarkupContent(28, "<th scope=\"col\" b-llpnwasrrm>Doc nr</th>\r\n\t\t\t\t");

                    // Each sortable header follows one pattern: a pointer cursor, an onclick that
                    // passes a field-name string to ChangeSortOrder, a label, and an arrow only
                    // when OrderByFieldName equals that same string. The literal in the lambda and
                    // the literal in the if must stay identical, or the column sorts but never
                    // shows its arrow.
                    __builder2.OpenElement(29, "th");
                    __builder2.AddAttribute(30, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(31, "scope", "col");
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after ChangeSortOrder returns, which is how the new arrow appears.
                    // The lambda is rebuilt on each render, which Blazor handles as an ordinary
                    // parameter change.
                    __builder2.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("FileName")));
                    __builder2.AddAttribute(33, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(34, "<span b-llpnwasrrm>Bestand</span>");
                    if (OrderByFieldName == "FileName") {
                        __builder2.OpenElement(35, "span");
                        __builder2.AddAttribute(36, "b-llpnwasrrm");
                        __builder2.OpenElement(37, "i");
                        // The arrow direction comes only from OrderAscending: true yields
                        // arrow-down-short and false yields arrow-up-short. With OrderByFieldName
                        // "FileName" and OrderAscending false, this icon gets the class
                        // evvivia-pr-5 evvivia-fs-18 bi bi-arrow-up-short.
                        __builder2.AddAttribute(38, "class", "evvivia-pr-5 evvivia-fs-18 bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short");
                        __builder2.AddAttribute(39, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(40, "\r\n\t\t\t\t");

                    __builder2.OpenElement(41, "th");
                    __builder2.AddAttribute(42, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(43, "scope", "col");
                    // "PageCountEnd" is the sort key for the Pagina's column, and the body cell
                    // for this column shows item.PageCountEnd, so the sort key and the shown value
                    // are the same property.
                    __builder2.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("PageCountEnd")));
                    __builder2.AddAttribute(45, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(46, "<span b-llpnwasrrm>Pagina's</span>");
                    if (OrderByFieldName == "PageCountEnd") {
                        __builder2.OpenElement(47, "span");
                        __builder2.AddAttribute(48, "b-llpnwasrrm");
                        __builder2.OpenElement(49, "i");
                        __builder2.AddAttribute(50, "class", "evvivia-pr-5 evvivia-fs-18 bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short");
                        __builder2.AddAttribute(51, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(52, "\r\n\t\t\t\t");

                    __builder2.OpenElement(53, "th");
                    __builder2.AddAttribute(54, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(55, "scope", "col");
                    // The Creatiedatum column sorts by "OriginalFileCreationDate", the same
                    // property its body cell formats as a date.
                    __builder2.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("OriginalFileCreationDate")));
                    __builder2.AddAttribute(57, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(58, "<span b-llpnwasrrm>Creatiedatum</span>");
                    if (OrderByFieldName == "OriginalFileCreationDate") {
                        __builder2.OpenElement(59, "span");
                        __builder2.AddAttribute(60, "b-llpnwasrrm");
                        __builder2.OpenElement(61, "i");
                        // Same arrow rule as the other columns. Only the order of the class names
                        // in the string differs, and class order has no effect on which CSS rules
                        // apply.
                        __builder2.AddAttribute(62, "class", "bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short evvivia-pr-5 evvivia-fs-18");
                        __builder2.AddAttribute(63, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(64, "\r\n\t\t\t\t");

                    __builder2.OpenElement(65, "th");
                    __builder2.AddAttribute(66, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(67, "scope", "col");
                    // The Uploaddatum column sorts by "UploadedAt", the property its body cell
                    // formats.
                    __builder2.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("UploadedAt")));
                    __builder2.AddAttribute(69, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(70, "<span b-llpnwasrrm>Uploaddatum</span>");
                    if (OrderByFieldName == "UploadedAt") {
                        __builder2.OpenElement(71, "span");
                        __builder2.AddAttribute(72, "b-llpnwasrrm");
                        __builder2.OpenElement(73, "i");
                        __builder2.AddAttribute(74, "class", "bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short evvivia-pr-5 evvivia-fs-18");
                        __builder2.AddAttribute(75, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(76, "\r\n\t\t\t\t");
                    // Subset has no sort handler, since a row can carry several subset names and
                    // the header passes no key for them.
                    __builder2.AddMarkupContent(77, "<th scope=\"col\" b-llpnwasrrm>Subset</th>\r\n\t\t\t\t");

                    __builder2.OpenElement(78, "th");
                    __builder2.AddAttribute(79, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(80, "scope", "col");
                    // The Notitie column sorts by "Comment", the text shown in italics in its body
                    // cell.
                    __builder2.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("Comment")));
                    __builder2.AddAttribute(82, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(83, "<span b-llpnwasrrm>Notitie</span>");
                    if (OrderByFieldName == "Comment") {
                        __builder2.OpenElement(84, "span");
                        __builder2.AddAttribute(85, "b-llpnwasrrm");
                        __builder2.OpenElement(86, "i");
                        __builder2.AddAttribute(87, "class", "bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short evvivia-pr-5 evvivia-fs-18");
                        __builder2.AddAttribute(88, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(89, "\r\n\t\t\t\t");

                    __builder2.OpenElement(90, "th");
                    __builder2.AddAttribute(91, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(92, "scope", "col");
                    // The Tags column sorts by "Tags", even though each row shows its tags as a
                    // list of badges.
                    __builder2.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("Tags")));
                    __builder2.AddAttribute(94, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(95, "<span b-llpnwasrrm>Tags</span>");
                    if (OrderByFieldName == "Tags") {
                        __builder2.OpenElement(96, "span");
                        __builder2.AddAttribute(97, "b-llpnwasrrm");
                        __builder2.OpenElement(98, "i");
                        __builder2.AddAttribute(99, "class", "evvivia-pr-5 evvivia-fs-18 bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short");
                        __builder2.AddAttribute(100, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(101, "\r\n\t\t\t\t");

                    __builder2.OpenElement(102, "th");
                    __builder2.AddAttribute(103, "class", "evvivia-cursor-pointer");
                    __builder2.AddAttribute(104, "scope", "col");
                    // The Id column uses "DocumentId" as its sort key.
                    __builder2.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder("DocumentId")));
                    __builder2.AddAttribute(106, "b-llpnwasrrm");
                    __builder2.AddMarkupContent(107, "<span b-llpnwasrrm>Id</span>");
                    if (OrderByFieldName == "DocumentId") {
                        __builder2.OpenElement(108, "span");
                        __builder2.AddAttribute(109, "b-llpnwasrrm");
                        __builder2.OpenElement(110, "i");
                        __builder2.AddAttribute(111, "class", "evvivia-pr-5 evvivia-fs-18 bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short");
                        __builder2.AddAttribute(112, "b-llpnwasrrm");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(113, "\r\n\t\t\t\t");
                    // Status and the empty header above the action-menu column are written as one
                    // static markup block, which Blazor treats as a single frame and does not diff
                    // inside.
                    __builder2.AddMarkupContent(114, "<th scope=\"col\" b-llpnwasrrm>Status</th>\r\n\t\t\t\t<th b-llpnwasrrm></th>\r\n                ");

                    // The last header cell switches to or away from a custom order by calling
                    // ChangeSortOrder(null). When OrderByFieldName is already null, the tooltip
                    // reads Custom sortering and an arrow shows the current direction. Otherwise
                    // it reads Sortering herstellen and an x-circle icon is shown.
                    __builder2.OpenElement(115, "th");
                    __builder2.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeSortOrder(null)));
                    // The data-bs attributes only mark the element for Bootstrap tooltips.
                    // Bootstrap shows such tooltips only after they have been initialised from
                    // script, so these attributes do nothing by themselves.
                    __builder2.AddAttribute(117, "data-bs-toggle", "tooltip");
                    __builder2.AddAttribute(118, "data-bs-placement", "top");
                    __builder2.AddAttribute(119, "data-bs-title", OrderByFieldName == null ? "Custom sortering" : "Sortering herstellen");
                    __builder2.AddAttribute(120, "b-llpnwasrrm");
                    // Null here means no column key is chosen. The arrow still follows
                    // OrderAscending, so OrderAscending true gives bi-arrow-down-short in this
                    // cell.
                    if (OrderByFieldName == null) {
                        __builder2.OpenElement(121, "i");
                        __builder2.AddAttribute(122, "class", "evvivia-pr-5 evvivia-fs-18 bi bi-arrow-" + (OrderAscending ? "down" : "up") + "-short");
                        __builder2.AddAttribute(123, "b-llpnwasrrm");
                        __builder2.CloseElement();
                    } else {
                        __builder2.AddMarkupContent(124, "<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-x-circle\" data-bs-toggle=\"tooltip\" b-llpnwasrrm></i>");
                    }
                    __builder2.CloseElement();
                }, 125,
                (rowContext) => (__builder2) => {
                    // rowContext.Item1 is the int the Table supplies with each item, and Item2 is
                    // the document's view model. Item1 is used only for the shown row number and
                    // the similarity-score check; every other cell reads item.
                    var item = rowContext.Item2;
                    // Removed documents get evvivia-opacity-50 on their data cells. The checkbox
                    // cell and the actions cell never use cellClass, so those two stay at full
                    // opacity for removed rows.
                    var cellClass = item.IsRemoved ? "evvivia-opacity-50" : "";

                    __builder2.OpenElement(126, "td");
                    __builder2.AddAttribute(127, "b-llpnwasrrm");
                    __builder2.OpenElement(128, "input");
                    __builder2.AddAttribute(129, "class", "form-check-input");
                    __builder2.AddAttribute(130, "aria-label", "Selecteer document");
                    // Row checkboxes are disabled in CutMode, just like the select-all box, so no
                    // document can be checked or unchecked from the table while cutting.
                    __builder2.AddAttribute(131, "disabled", CutMode);
                    __builder2.AddAttribute(132, "type", "checkbox");
                    // The lambda captures this row's item, so OnCheckboxChanged gets both the
                    // checkbox event and the document it belongs to. The checked value is read
                    // from item.IsSelected, so the box shows whatever the view model holds at
                    // render time.
                    __builder2.AddAttribute(133, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCheckboxChanged(e, item)));
                    __builder2.AddAttribute(134, "checked", item.IsSelected);
                    // OnKeyDown and OnKeyUp are attached to every row checkbox. They receive only
                    // the keyboard event and are not told which item the checkbox belongs to.
                    __builder2.AddAttribute(135, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                    __builder2.AddAttribute(136, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
                    __builder2.AddAttribute(137, "b-llpnwasrrm");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(138, "\r\n\t                ");

                    // Number of the row, not the document number
                    __builder2.OpenElement(139, "td");
                    __builder2.AddAttribute(140, "class", cellClass);
                    __builder2.AddAttribute(141, "b-llpnwasrrm");
                    // The int the Table supplied for this row goes through GetDisplayRowNumber,
                    // and whatever that method returns is written as the cell's text.
                    __builder2.AddContent(142, GetDisplayRowNumber(rowContext.Item1));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(143, "\r\n\t\t\t\t");

                    __builder2.OpenElement(144, "td");
                    __builder2.AddAttribute(145, "class", cellClass);
                    __builder2.AddAttribute(146, "b-llpnwasrrm");
                    // The file-name wrapper holds, in this order: hierarchy indentation, a
                    // file-type icon or a similarity score, the clickable name, and an optional
                    // asterisk for similar documents.
                    __builder2.OpenElement(147, "div");
                    __builder2.AddAttribute(148, "class", "filename-wrapper");
                    __builder2.AddAttribute(149, "b-llpnwasrrm");
                    // With ShowHierarchy on, a document at Level n gets n spans: n minus one wide
                    // tab-padding-30 spacers, then one tab-padding-10 paperclip. Level 3 gives two
                    // spacers and then the paperclip, Level 1 gives only the paperclip, and Level
                    // 0 or below gives nothing because the loop never runs.
                    if (ShowHierarchy) {
                        for (var i = 0; i < item.Level; i++) {
                            if (i < item.Level - 1) {
                                // Both markup calls in the loop reuse their fixed sequence
                                // numbers, 150 and 151, on every pass, which Blazor accepts for
                                // content repeated in a loop.
                                __builder2.AddMarkupContent(150, "<span class=\"tab-padding-30\" b-llpnwasrrm></span>");
                            } else {
                                __builder2.AddMarkupContent(151, "<span class=\"tab-padding-10 bi bi-paperclip\" b-llpnwasrrm></span>");
                            }
                        }
                    }
                    // The extension is normalised only for the comparisons below: surrounding dots
                    // are trimmed and it is lower-cased, so ".ZIP" becomes "zip". A null
                    // OriginalFileExtension leaves extension null.
                    var extension = item.OriginalFileExtension?.Trim('.').ToLower();
                    // Icons are drawn only when Similars is false, and the checks run in order. No
                    // extension gives the generic file icon, zip gives the zip icon, msg or eml
                    // give the envelope with title E-mail, and anything else asks GetIcon. For
                    // ".EML", extension is "eml" and the envelope is chosen.
                    if (item.OriginalFileExtension == null && !Similars) {
                        __builder2.AddMarkupContent(152, "<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-file-earmark\" b-llpnwasrrm></i>");
                    } else if (extension == "zip" && !Similars) {
                        __builder2.AddMarkupContent(153, "<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-file-zip\" b-llpnwasrrm></i>");
                    } else if (new[] { "msg", "eml" }.Contains(extension) && !Similars) {
                        __builder2.AddMarkupContent(154, "<i class=\"evvivia-pr-5 evvivia-fs-18 bi bi-envelope-at\" title=\"E-mail\" b-llpnwasrrm></i>");
                    } else if (!Similars) {
                        // GetIcon receives the raw OriginalFileExtension, not the trimmed
                        // lower-case one, with an empty string in place of null. Its result is
                        // appended after bi as a Bootstrap Icons class name.
                        var icon = GetIcon(item.OriginalFileExtension ?? "");
                        __builder2.OpenElement(155, "i");
                        __builder2.AddAttribute(156, "class", "evvivia-pr-5 evvivia-fs-18 bi " + icon);
                        __builder2.AddAttribute(157, "b-llpnwasrrm");
                        __builder2.CloseElement();
                    }
                    // In Similars mode the icon is replaced by a percentage score. The score is
                    // shown for every row except the one with index 0, and only while
                    // _elasticEnabled is true. A SimilarityScore of 87 renders as 87%.
                    if (Similars && rowContext.Item1 > 0 && _elasticEnabled) {
                        __builder2.OpenElement(158, "span");
                        __builder2.AddAttribute(159, "class", "text-success evvivia-bold evvivia-pr-5");
                        __builder2.AddAttribute(160, "title", "Procentuele overeenkomst");
                        __builder2.AddAttribute(161, "data-bs-toggle", "tooltip");
                        __builder2.AddAttribute(162, "b-llpnwasrrm");
                        __builder2.AddContent(163, item.SimilarityScore + "%");
                        __builder2.CloseElement();
                    }
                    // The name is shown as two adjacent text nodes, FileName and then
                    // OriginalFileExtension. Their concatenation is used for both title and
                    // data-tooltip-text, so the full name is available on hover.
                    __builder2.OpenElement(164, "span");
                    __builder2.AddAttribute(165, "data-tooltip-text", item.FileName + item.OriginalFileExtension);
                    // In CutMode the pointer cursor is dropped, and removed documents are struck
                    // through. For a removed item outside CutMode the class becomes "word-cut
                    // evvivia-cursor-pointer text-decoration-line-through"; in CutMode for a
                    // document that is not removed, only word-cut remains, padded with spaces.
                    __builder2.AddAttribute(166, "class", "word-cut " + (CutMode ? "" : "evvivia-cursor-pointer") + " " + (item.IsRemoved ? "text-decoration-line-through" : ""));
                    __builder2.AddAttribute(167, "title", item.FileName + item.OriginalFileExtension);
                    // The preview handler is attached in every mode and receives the document id
                    // with the raw extension. The lambda returns its task, so Blazor re-renders
                    // again once HandlePreviewClicked completes.
                    __builder2.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandlePreviewClicked(item.DocumentId, item.OriginalFileExtension)));
                    __builder2.AddAttribute(169, "b-llpnwasrrm");
                    __builder2.AddContent(170, item.FileName);
                    __builder2.AddContent(171, item.OriginalFileExtension);
                    __builder2.CloseElement();
                    // HasSimilars is a nullable bool compared with == true, so null counts as no
                    // similars. The asterisk appears only outside Similars mode and while
                    // _elasticEnabled is true; clicking it passes the document id to
                    // HandleHasSimilarsClick.
                    if (!Similars && item.HasSimilars == true && _elasticEnabled) {
                        __builder2.OpenElement(172, "i");
                        __builder2.AddAttribute(173, "class", "bi-asterisk text-warning ms-2 " + (CutMode ? "" : "evvivia-cursor-pointer"));
                        __builder2.AddAttribute(174, "title", "Bekijk vergelijkbare documenten");
                        __builder2.AddAttribute(175, "data-bs-toggle", "tooltip");
                        __builder2.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleHasSimilarsClick(item.DocumentId)));
                        __builder2.AddAttribute(177, "b-llpnwasrrm");
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(178, "\r\n\r\n\t\t        ");

                    __builder2.OpenElement(179, "td");
                    __builder2.AddAttribute(180, "class", cellClass);
                    __builder2.AddAttribute(181, "b-llpnwasrrm");
                    // PageCountEnd is nullable. A null value passes null to AddContent and the
                    // cell stays empty, and invariant culture fixes the number format whatever the
                    // current culture is.
                    __builder2.AddContent(182, item.PageCountEnd?.ToString(CultureInfo.InvariantCulture));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(183, "\r\n\t\t        ");

                    __builder2.OpenElement(184, "td");
                    __builder2.AddAttribute(185, "class", cellClass);
                    __builder2.AddAttribute(186, "b-llpnwasrrm");
                    // Dates use the fixed pattern dd-MM-yyyy with invariant culture, so the day
                    // always comes first and the separator is always a hyphen, whatever culture
                    // the app runs in. A null date leaves the cell empty.
                    __builder2.AddContent(187, item.OriginalFileCreationDate?.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(188, "\r\n\t\t        ");

                    __builder2.OpenElement(189, "td");
                    __builder2.AddAttribute(190, "class", cellClass);
                    __builder2.AddAttribute(191, "b-llpnwasrrm");
                    // UploadedAt follows the same pattern and the same null handling as the
                    // creation date.
                    __builder2.AddContent(192, item.UploadedAt?.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(193, "\r\n\t\t\t\t");

                    __builder2.OpenElement(194, "td");
                    __builder2.AddAttribute(195, "class", cellClass);
                    __builder2.AddAttribute(196, "b-llpnwasrrm");
                    // Each subset name becomes a small blue BadgeComponent followed by a
                    // non-breaking-space span as a gap. Sequence numbers 197 to 202 repeat for
                    // each name, and a null or empty SubsetNames leaves the cell empty.
                    if (item.SubsetNames != null) {
                        foreach (var name in item.SubsetNames) {
                            __builder2.OpenComponent<BadgeComponent>(197);
                            __builder2.AddComponentParameter(198, "Colour", "blue");
                            __builder2.AddComponentParameter(199, "Type", "small");
                            __builder2.AddComponentParameter(200, "Input", name);
                            __builder2.CloseComponent();
                            __builder2.AddMarkupContent(201, "\r\n\t\t\t\t\t\t\t");
                            __builder2.AddMarkupContent(202, "<span b-llpnwasrrm>&nbsp;</span>");
                        }
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(203, "\r\n\t\t        ");

                    __builder2.OpenElement(204, "td");
                    __builder2.AddAttribute(205, "class", cellClass);
                    __builder2.AddAttribute(206, "b-llpnwasrrm");
                    __builder2.OpenElement(207, "span");
                    __builder2.AddAttribute(208, "class", "fst-italic word-cut");
                    __builder2.AddAttribute(209, "b-llpnwasrrm");
                    // The comment is written as text content, so Blazor HTML-encodes it, and any
                    // markup inside a comment is shown as plain characters.
                    __builder2.AddContent(210, item.Comment);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(211, "\r\n\t\t        ");

                    __builder2.OpenElement(212, "td");
                    __builder2.AddAttribute(213, "class", cellClass);
                    __builder2.AddAttribute(214, "b-llpnwasrrm");
                    // Tags follow the subset pattern with gray badges. Type and Colour are passed
                    // in the opposite order here, which has no effect because component parameters
                    // are matched by name.
                    if (item.Tags != null) {
                        foreach (var tag in item.Tags) {
                            __builder2.OpenComponent<BadgeComponent>(215);
                            __builder2.AddComponentParameter(216, "Type", "small");
                            __builder2.AddComponentParameter(217, "Colour", "gray");
                            __builder2.AddComponentParameter(218, "Input", tag);
                            __builder2.CloseComponent();
                            __builder2.AddMarkupContent(219, "\r\n\t\t\t\t\t\t\t");
                            __builder2.AddMarkupContent(220, "<span b-llpnwasrrm>&nbsp;</span>");
                        }
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(221, "\r\n\t\t        ");

                    __builder2.OpenElement(222, "td");
                    __builder2.AddAttribute(223, "class", cellClass);
                    __builder2.AddAttribute(224, "b-llpnwasrrm");
                    __builder2.OpenElement(225, "span");
                    __builder2.AddAttribute(226, "b-llpnwasrrm");
                    __builder2.AddContent(227, item.DossierDocumentId);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(228, "\r\n\t\t\t\t");

                    __builder2.OpenElement(229, "td");
                    __builder2.AddAttribute(230, "class", cellClass);
                    __builder2.AddAttribute(231, "b-llpnwasrrm");
                    // Error and Failure badges are wrapped in a span whose title is
                    // item.SystemNote, so hovering shows that note; other states get the badge
                    // alone. In both cases the colour and label come from GetColorAttribute and
                    // GetDescription on the state.
                    if (item.State == DocumentState.Error || item.State == DocumentState.Failure) {
                        __builder2.OpenElement(232, "span");
                        __builder2.AddAttribute(233, "title", item.SystemNote);
                        __builder2.AddAttribute(234, "class", "tooltip-target");
                        __builder2.AddAttribute(235, "b-llpnwasrrm");
                        __builder2.OpenComponent<BadgeComponent>(236);
                        __builder2.AddComponentParameter(237, "Type", "small");
                        __builder2.AddComponentParameter(238, "Colour", item.State.GetColorAttribute());
                        __builder2.AddComponentParameter(239, "Input", item.State.GetDescription());
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    } else {
                        __builder2.OpenComponent<BadgeComponent>(240);
                        __builder2.AddComponentParameter(241, "Type", "small");
                        __builder2.AddComponentParameter(242, "Colour", item.State.GetColorAttribute());
                        __builder2.AddComponentParameter(243, "Input", item.State.GetDescription());
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(244, "\r\n\t\t\t    ");

                    __builder2.OpenElement(245, "td");
                    __builder2.AddAttribute(246, "class", cellClass);
                    __builder2.AddAttribute(247, "b-llpnwasrrm");
                    // IsDuplicate is nullable, so only an explicit true shows the flag with the
                    // tooltip saying the document already exists within this dossier.
                    if (item.IsDuplicate == true) {
                        __builder2.OpenElement(248, "i");
                        __builder2.AddAttribute(249, "class", "bi-flag text-secondary");
                        __builder2.AddAttribute(250, "data-bs-toggle", "tooltip");
                        __builder2.AddAttribute(251, "data-bs-placement", "top");
                        __builder2.AddAttribute(252, "data-bs-title", "Document bestaat al binnen dit dossier.");
                        __builder2.AddAttribute(253, "b-llpnwasrrm");
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(254, "\r\n\t\t\t\t");

                    // The action cell picks one of three menus: error or failure documents that
                    // are not removed, removed documents in any state, and all other documents.
                    // The first two render nothing for users outside their five roles, because
                    // their AuthorizeView has only ChildContent. The third also has a
                    // NotAuthorized menu.
                    __builder2.OpenElement(255, "td");
                    __builder2.AddAttribute(256, "b-llpnwasrrm");
                    // Checking !item.IsRemoved first sends removed documents in Error or Failure
                    // to the removed branch, where they get restore options instead of repair.
                    if (!item.IsRemoved && (item.State == DocumentState.Failure || item.State == DocumentState.Error)) {
                        __builder2.OpenComponent<AuthorizeView>(257);
                        // AuthorizeView reads Roles as a comma-separated list, trims each entry
                        // and authorises a user who is in any one of them. The stray space before
                        // a comma in one list further down therefore makes no difference.
                        __builder2.AddComponentParameter(258, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin, IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler");
                        __builder2.AddAttribute(259, "ChildContent", (RenderFragment<AuthenticationState>)((outerAuth) => (__builder3) => {
                            __builder3.OpenElement(260, "div");
                            __builder3.AddAttribute(261, "class", "d-flex align-items-center justify-content-end gap-1 evvivia-nowrap");
                            __builder3.AddAttribute(262, "b-llpnwasrrm");
                            __builder3.OpenElement(263, "div");
                            __builder3.AddAttribute(264, "class", "dropdown position_initial");
                            __builder3.AddAttribute(265, "b-llpnwasrrm");
                            __builder3.OpenComponent<AuthorizeView>(266);
                            __builder3.AddComponentParameter(267, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin, IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler");
                            __builder3.AddAttribute(268, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                // The three-dots button opens the Bootstrap dropdown through
                                // data-bs-toggle; no Blazor handler runs when the menu opens.
                                __builder4.AddMarkupContent(269, "<button type=\"button\" aria-label=\"Documentacties\" class=\"btn btn-sm border-0 rounded-circle\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" b-llpnwasrrm><i class=\"bi-three-dots-vertical\" b-llpnwasrrm></i></button>\r\n                                    ");
                                __builder4.OpenElement(270, "ul");
                                // In CutMode the list gets evvivia-hidden instead of
                                // dropdown-menu, so it loses the class Bootstrap uses to treat it
                                // as the button's menu.
                                __builder4.AddAttribute(271, "class", CutMode ? "evvivia-hidden" : "dropdown-menu");
                                __builder4.AddAttribute(272, "b-llpnwasrrm");
                                __builder4.OpenComponent<AuthorizeView>(273);
                                // Repair actions are limited to the two admin roles. Repareer en
                                // Verwerk is added only when the view model's CanRecoverAndProcess
                                // is true.
                                __builder4.AddComponentParameter(274, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
                                __builder4.AddAttribute(275, "ChildContent", (RenderFragment<AuthenticationState>)((_) => (__builder5) => {
                                    __builder5.OpenElement(276, "li");
                                    __builder5.AddAttribute(277, "b-llpnwasrrm");
                                    __builder5.OpenElement(278, "button");
                                    __builder5.AddAttribute(279, "class", "dropdown-item d-flex justify-content-between");
                                    // RecoverFaultyDocument gets only the document id captured
                                    // from this row; the dossier and subset are not passed.
                                    __builder5.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RecoverFaultyDocument(item.DocumentId)));
                                    __builder5.AddAttribute(281, "b-llpnwasrrm");
                                    __builder5.AddMarkupContent(282, "\r\n                                                    Repareer<i class=\"bi-tools\" b-llpnwasrrm></i>");
                                    __builder5.CloseElement();
                                    __builder5.CloseElement();
                                    if (item.CanRecoverAndProcess) {
                                        __builder5.OpenElement(283, "li");
                                        __builder5.AddAttribute(284, "b-llpnwasrrm");
                                        __builder5.OpenElement(285, "button");
                                        __builder5.AddAttribute(286, "class", "dropdown-item d-flex justify-content-between");
                                        __builder5.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RecoverAndProcessFaultyDocument(item.DocumentId)));
                                        __builder5.AddAttribute(288, "b-llpnwasrrm");
                                        __builder5.AddMarkupContent(289, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tRepareer en Verwerk<i class=\"bi-wrench-adjustable\" b-llpnwasrrm></i>");
                                        __builder5.CloseElement();
                                        __builder5.CloseElement();
                                    }
                                }));
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(290, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                                __builder4.OpenElement(291, "li");
                                __builder4.AddAttribute(292, "b-llpnwasrrm");
                                __builder4.OpenElement(293, "button");
                                // The disabled class greys out the item, and Bootstrap's
                                // dropdown-item styling also blocks pointer events for it, while
                                // the onclick stays bound. Renaming is blocked while the document
                                // is Processing, Validating or Anonymized.
                                __builder4.AddAttribute(294, "class", "dropdown-item d-flex justify-content-between " + (item.State == DocumentState.Processing ||
                                                                                                                   item.State == DocumentState.Validating ||
                                                                                                                   item.State == DocumentState.Anonymized ? "disabled" : string.Empty));
                                __builder4.AddAttribute(295, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditFileNameDialog(item.DocumentId)));
                                __builder4.AddAttribute(296, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(297, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tBestandsnaam<i class=\"bi-alphabet\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                                // Verwijder uit subset appears only when a non-empty SubsetId is
                                // set and the current page is that subset's own route. The current
                                // path is rebuilt from NavigationManager.Uri, made relative to the
                                // base URI and prefixed with a slash, then compared with
                                // PageRouteConstants.SubsetRouteWithId for DossierId and SubsetId.
                                if (SubsetId != null && SubsetId != Guid.Empty) {
                                    if ($"/{NavigationManager.ToBaseRelativePath(NavigationManager.Uri)}" == PageRouteConstants.SubsetRouteWithId(DossierId, SubsetId.Value)) {
                                        __builder4.OpenElement(298, "li");
                                        __builder4.AddAttribute(299, "b-llpnwasrrm");
                                        __builder4.OpenElement(300, "button");
                                        __builder4.AddAttribute(301, "class", "dropdown-item d-flex justify-content-between");
                                        __builder4.AddAttribute(302, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromSubset(item.DocumentId)));
                                        __builder4.AddAttribute(303, "b-llpnwasrrm");
                                        __builder4.AddMarkupContent(304, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tVerwijder uit subset\r\n                                                    <i class=\"ms-3 bi-folder-minus\" b-llpnwasrrm></i>");
                                        __builder4.CloseElement();
                                        __builder4.CloseElement();
                                    }
                                }
                                __builder4.OpenElement(305, "li");
                                __builder4.AddAttribute(306, "b-llpnwasrrm");
                                __builder4.OpenElement(307, "button");
                                __builder4.AddAttribute(308, "class", "dropdown-item d-flex justify-content-between text-danger");
                                // ShowConfirmDeleteDialog gets a collection holding just this
                                // document id, plus DossierId, SubsetId and true. The delete
                                // dialog below reloads the list through RefreshDocuments(false)
                                // when it is submitted.
                                __builder4.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowConfirmDeleteDialog([item.DocumentId], DossierId, SubsetId, true)));
                                __builder4.AddAttribute(310, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(311, "\r\n                                                Verwijder<i class=\"bi-trash3\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                                __builder4.AddMarkupContent(312, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                                __builder4.AddMarkupContent(313, "<li b-llpnwasrrm><hr class=\"dropdown-divider\" b-llpnwasrrm></li>\r\n\t\t\t\t\t\t\t\t\t\t\t");
                                // Historiek is shown only to the two admin roles, while Structuur
                                // below is open to every role the outer view allows.
                                __builder4.OpenComponent<AuthorizeView>(314);
                                __builder4.AddComponentParameter(315, "Roles", "IsIdpTenantAdmin, IsGlobalAdmin");
                                __builder4.AddAttribute(316, "ChildContent", (RenderFragment<AuthenticationState>)((adminContext) => (__builder5) => {
                                    __builder5.OpenElement(317, "li");
                                    __builder5.AddAttribute(318, "b-llpnwasrrm");
                                    __builder5.OpenElement(319, "button");
                                    __builder5.AddAttribute(320, "class", "dropdown-item d-flex justify-content-between");
                                    // The activities dialog gets DossierId as well as the document
                                    // id, unlike the structure dialog, which takes only the id.
                                    __builder5.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentActivitiesDialog(DossierId, item.DocumentId)));
                                    __builder5.AddAttribute(322, "b-llpnwasrrm");
                                    __builder5.AddMarkupContent(323, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tHistoriek<i class=\"bi-hourglass-split\" b-llpnwasrrm></i>");
                                    __builder5.CloseElement();
                                    __builder5.CloseElement();
                                }));
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(324, "\r\n                                                ");
                                __builder4.OpenElement(325, "li");
                                __builder4.AddAttribute(326, "b-llpnwasrrm");
                                __builder4.OpenElement(327, "button");
                                __builder4.AddAttribute(328, "class", "dropdown-item d-flex justify-content-between");
                                // ShowDocumentStructureDialog receives only the id; the dialog it
                                // shows is the DocumentStructureDialog rendered after the table.
                                __builder4.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentStructureDialog(item.DocumentId)));
                                __builder4.AddAttribute(330, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(331, "\r\n                                                        Structuur<i class=\"bi-diagram-3\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }));
                        __builder2.CloseComponent();
                    } else if (item.IsRemoved) {
                        // For removed documents, the menu button gets pe-0 when the document has
                        // page comments. The red comment pill after the menu is visible in exactly
                        // that case.
                        __builder2.OpenComponent<AuthorizeView>(332);
                        __builder2.AddComponentParameter(333, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin, IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler");
                        __builder2.AddAttribute(334, "ChildContent", (RenderFragment<AuthenticationState>)((outerAuth) => (__builder3) => {
                            __builder3.OpenElement(335, "div");
                            __builder3.AddAttribute(336, "class", "d-flex align-items-center justify-content-end evvivia-nowrap");
                            __builder3.AddAttribute(337, "b-llpnwasrrm");
                            __builder3.OpenElement(338, "div");
                            __builder3.AddAttribute(339, "class", "dropdown position_initial d-inline-flex align-items-center");
                            __builder3.AddAttribute(340, "b-llpnwasrrm");
                            __builder3.OpenElement(341, "button");
                            __builder3.AddAttribute(342, "type", "button");
                            __builder3.AddAttribute(343, "aria-label", "Documentacties");
                            __builder3.AddAttribute(344, "class", "btn btn-sm border-0 rounded-circle p-0 d-flex align-items-center justify-content-center " + (item.HasPageComments ? "pe-0" : ""));
                            __builder3.AddAttribute(345, "data-bs-toggle", "dropdown");
                            __builder3.AddAttribute(346, "aria-expanded", "false");
                            __builder3.AddAttribute(347, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(348, "<i class=\"bi-three-dots-vertical\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(349, "\r\n                                    ");
                            __builder3.OpenElement(350, "ul");
                            __builder3.AddAttribute(351, "class", CutMode ? "evvivia-hidden" : "dropdown-menu");
                            __builder3.AddAttribute(352, "b-llpnwasrrm");
                            // The same subset-route check as in the error menu decides whether
                            // Verwijder uit subset is offered for a removed document.
                            if (SubsetId != null && SubsetId != Guid.Empty) {
                                if ($"/{NavigationManager.ToBaseRelativePath(NavigationManager.Uri)}" == PageRouteConstants.SubsetRouteWithId(DossierId, SubsetId.Value)) {
                                    __builder3.OpenElement(353, "li");
                                    __builder3.AddAttribute(354, "b-llpnwasrrm");
                                    __builder3.OpenElement(355, "button");
                                    __builder3.AddAttribute(356, "class", "dropdown-item d-flex justify-content-between");
                                    __builder3.AddAttribute(357, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromSubset(item.DocumentId)));
                                    __builder3.AddAttribute(358, "b-llpnwasrrm");
                                    __builder3.AddMarkupContent(359, "\r\n                                                    Verwijder uit subset\r\n                                                    <i class=\"ms-3 bi-folder-minus\" b-llpnwasrrm></i>");
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                            }
                            // IsContainer decides from the original extension. Containers never
                            // get Valideer in this menu, whatever their state was before removal.
                            var isContainer = IsContainer(item.OriginalFileExtension);
                            if (!isContainer) {
                                // A removed document is judged by OriginalState, the state it had
                                // before removal, and can still be validated if it was in a state
                                // validation accepts (ready for validation, saved or finished).
                                if (CanBeValidated(item.OriginalState)) {
                                    __builder3.OpenElement(360, "li");
                                    __builder3.AddAttribute(361, "b-llpnwasrrm");
                                    __builder3.OpenElement(362, "button");
                                    __builder3.AddAttribute(363, "class", "dropdown-item d-flex justify-content-between");
                                    // GoToManualValidation receives only the document id, in this
                                    // menu and in the two menus for active documents.
                                    __builder3.AddAttribute(364, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToManualValidation(item.DocumentId)));
                                    __builder3.AddAttribute(365, "b-llpnwasrrm");
                                    __builder3.AddMarkupContent(366, "\r\n                                                    Valideer<i class=\"bi-list-check\" b-llpnwasrrm></i>");
                                    __builder3.CloseElement();
                                    __builder3.CloseElement();
                                }
                            }
                            __builder3.OpenComponent<AuthorizeView>(367);
                            // Herstellen is offered only to the three tenant roles, so a user
                            // whose only roles are the two admin roles does not see it.
                            __builder3.AddComponentParameter(368, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator");
                            __builder3.AddAttribute(369, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                __builder4.OpenElement(370, "li");
                                __builder4.AddAttribute(371, "b-llpnwasrrm");
                                __builder4.OpenElement(372, "button");
                                __builder4.AddAttribute(373, "class", "dropdown-item d-flex justify-content-between");
                                // RestoreDocument takes a collection of ids; from a row it always
                                // gets a one-element collection.
                                __builder4.AddAttribute(374, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreDocument([item.DocumentId])));
                                __builder4.AddAttribute(375, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(376, "\r\n                                                    Herstellen<i class=\"bi-arrow-counterclockwise\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(377, "\r\n                                        ");
                            __builder3.OpenComponent<AuthorizeView>(378);
                            // Permanent deletion is open to tenant administrators, tenant
                            // coordinators and both admin roles, but not to tenant handlers.
                            __builder3.AddComponentParameter(379, "Roles", "IsTenantAdministrator, IsTenantCoordinator , IsGlobalAdmin, IsIdpTenantAdmin");
                            __builder3.AddAttribute(380, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                __builder4.OpenElement(381, "li");
                                __builder4.AddAttribute(382, "b-llpnwasrrm");
                                __builder4.OpenElement(383, "button");
                                __builder4.AddAttribute(384, "class", "dropdown-item d-flex justify-content-between text-danger");
                                // Unlike the soft delete, ShowConfirmHardDeleteDialog gets no
                                // trailing bool. The hard-delete dialog also reloads the list
                                // through RefreshDocuments(false) on submit.
                                __builder4.AddAttribute(385, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowConfirmHardDeleteDialog([item.DocumentId], DossierId, SubsetId)));
                                __builder4.AddAttribute(386, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(387, "\r\n                                                    Definitief verwijderen\r\n                                                ");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            // Opmerkingen appears only for documents with page comments, and no
                            // role check applies beyond the outer view.
                            if (item.HasPageComments) {
                                __builder3.OpenElement(388, "li");
                                __builder3.AddAttribute(389, "b-llpnwasrrm");
                                __builder3.OpenElement(390, "button");
                                __builder3.AddAttribute(391, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(392, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToCommentPage(item.DocumentId)));
                                __builder3.AddAttribute(393, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(394, "\r\n                                                    Opmerkingen<i class=\" bi-chat-left\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            // The divider is static markup, so it appears even when none of the
                            // items above it render for the current user.
                            __builder3.AddMarkupContent(395, "<li b-llpnwasrrm><hr class=\"dropdown-divider\" b-llpnwasrrm></li>\r\n                                        ");
                            __builder3.OpenComponent<AuthorizeView>(396);
                            __builder3.AddComponentParameter(397, "Roles", "IsIdpTenantAdmin, IsGlobalAdmin");
                            __builder3.AddAttribute(398, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                __builder4.OpenElement(399, "li");
                                __builder4.AddAttribute(400, "b-llpnwasrrm");
                                __builder4.OpenElement(401, "button");
                                __builder4.AddAttribute(402, "class", "dropdown-item d-flex justify-content-between");
                                __builder4.AddAttribute(403, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentActivitiesDialog(DossierId, item.DocumentId)));
                                __builder4.AddAttribute(404, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(405, "\r\n                                                    Historiek<i class=\"bi-hourglass-split\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(406, "\r\n                                        ");
                            __builder3.OpenElement(407, "li");
                            __builder3.AddAttribute(408, "b-llpnwasrrm");
                            __builder3.OpenElement(409, "button");
                            __builder3.AddAttribute(410, "class", "dropdown-item d-flex justify-content-between");
                            __builder3.AddAttribute(411, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentStructureDialog(item.DocumentId)));
                            __builder3.AddAttribute(412, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(413, "\r\n                                                Structuur<i class=\"bi-diagram-3\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(414, "\r\n                                    ");
                            __builder3.OpenElement(415, "i");
                            // The pill is always rendered so the row keeps the same layout.
                            // Without comments it gets Bootstrap's invisible class, which hides it
                            // but keeps its space.
                            __builder3.AddAttribute(416, "class", "bi bi-circle-fill text-danger comment-pill " + (item.HasPageComments ? "" : "invisible"));
                            __builder3.AddAttribute(417, "data-bs-toggle", "tooltip");
                            __builder3.AddAttribute(418, "data-bs-placement", "top");
                            __builder3.AddAttribute(419, "data-bs-title", "Er is een opmerking op dit document.");
                            __builder3.AddAttribute(420, "b-llpnwasrrm");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }));
                        __builder2.CloseComponent();
                    } else {
                        // For active documents, users in the five roles get the full menu through
                        // Authorized, and everyone else gets a short NotAuthorized menu.
                        // Authorized is used instead of ChildContent because AuthorizeView allows
                        // a NotAuthorized fragment only alongside Authorized.
                        __builder2.OpenComponent<AuthorizeView>(421);
                        __builder2.AddComponentParameter(422, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin, IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler");
                        __builder2.AddAttribute(423, "Authorized", (RenderFragment<AuthenticationState>)((outerAuth) => (__builder3) => {
                            __builder3.OpenElement(424, "div");
                            __builder3.AddAttribute(425, "class", "d-flex align-items-center justify-content-end evvivia-nowrap");
                            __builder3.AddAttribute(426, "b-llpnwasrrm");
                            __builder3.OpenElement(427, "div");
                            __builder3.AddAttribute(428, "class", "dropdown position_initial d-inline-flex align-items-center");
                            __builder3.AddAttribute(429, "b-llpnwasrrm");
                            __builder3.OpenElement(430, "button");
                            __builder3.AddAttribute(431, "type", "button");
                            __builder3.AddAttribute(432, "aria-label", "Documentacties");
                            __builder3.AddAttribute(433, "class", "btn btn-sm border-0 rounded-circle p-0 d-flex align-items-center justify-content-center " + (item.HasPageComments ? "pe-0" : ""));
                            __builder3.AddAttribute(434, "data-bs-toggle", "dropdown");
                            __builder3.AddAttribute(435, "aria-expanded", "false");
                            __builder3.AddAttribute(436, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(437, "<i class=\"bi-three-dots-vertical\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(438, "\r\n                                ");
                            __builder3.OpenElement(439, "ul");
                            __builder3.AddAttribute(440, "class", CutMode ? "evvivia-hidden" : "dropdown-menu");
                            __builder3.AddAttribute(441, "b-llpnwasrrm");
                            // Vergelijk runs the same HandleHasSimilarsClick as the asterisk in
                            // the file-name cell. Here the only condition is HasSimilars == true.
                            if (item.HasSimilars == true) {
                                __builder3.OpenElement(442, "li");
                                __builder3.AddAttribute(443, "b-llpnwasrrm");
                                __builder3.OpenElement(444, "button");
                                __builder3.AddAttribute(445, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(446, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleHasSimilarsClick(item.DocumentId)));
                                __builder3.AddAttribute(447, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(448, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tVergelijk <i class=\"bi-asterisk ms-2\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.AddMarkupContent(449, "<li b-llpnwasrrm><hr class=\"dropdown-divider\" b-llpnwasrrm></li>\r\n\t\t\t\t\t\t\t\t\t\t");
                            // In the download group the three buttons differ only in the FileType
                            // passed to DownloadFile and in when they are disabled. Origineel is
                            // never disabled.
                            __builder3.AddMarkupContent(450, "<li b-llpnwasrrm><h6 class=\"dropdown-header\" b-llpnwasrrm>Download</h6></li>\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(451, "li");
                            __builder3.AddAttribute(452, "b-llpnwasrrm");
                            __builder3.OpenElement(453, "button");
                            __builder3.AddAttribute(454, "class", "dropdown-item d-flex justify-content-between");
                            __builder3.AddAttribute(455, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFile(item.DocumentId, FileType.Original)));
                            __builder3.AddAttribute(456, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(457, "\r\n                                            Origineel <i class=\"bi-file-earmark-arrow-down ms-2\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(458, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(459, "li");
                            __builder3.AddAttribute(460, "b-llpnwasrrm");
                            __builder3.OpenElement(461, "button");
                            // The intermediate download is disabled only while the document is
                            // Processing; every other state leaves it enabled.
                            __builder3.AddAttribute(462, "class", "dropdown-item d-flex justify-content-between " + (item.State == DocumentState.Processing ? "disabled" : string.Empty));
                            __builder3.AddAttribute(463, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFile(item.DocumentId, FileType.Intermediate)));
                            __builder3.AddAttribute(464, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(465, "\r\n                                            Tussentijds <i class=\"bi-eye ms-2\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(466, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(467, "li");
                            __builder3.AddAttribute(468, "b-llpnwasrrm");
                            __builder3.OpenElement(469, "button");
                            // The anonymised file can be downloaded only once the document is
                            // finished (Anonymized) or Locked.
                            __builder3.AddAttribute(470, "class", "dropdown-item d-flex justify-content-between " + (item.State == DocumentState.Anonymized || item.State == DocumentState.Locked ? string.Empty : "disabled"));
                            __builder3.AddAttribute(471, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFile(item.DocumentId, FileType.Anonymized)));
                            __builder3.AddAttribute(472, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(473, "\r\n                                            Geanonimiseerd <i class=\"bi-eye-slash ms-2\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(474, "\r\n                                    ");
                            __builder3.AddMarkupContent(475, "<li b-llpnwasrrm><hr class=\"dropdown-divider\" b-llpnwasrrm></li>\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenComponent<AuthorizeView>(476);
                            // Anonimiseer is limited to four roles: tenant coordinator, tenant
                            // administrator, tenant handler and global admin. IsIdpTenantAdmin is
                            // not among them.
                            __builder3.AddComponentParameter(477, "Roles", "IsTenantCoordinator,IsTenantAdministrator,IsTenantHandler,IsGlobalAdmin");
                            __builder3.AddAttribute(478, "Authorized", (RenderFragment<AuthenticationState>)((auth) => (__builder4) => {
                                __builder4.OpenElement(479, "li");
                                __builder4.AddAttribute(480, "b-llpnwasrrm");
                                __builder4.OpenElement(481, "button");
                                // Anonymising is enabled only for a non-container document that may
                                // still be queued: New, or Queued.
                                __builder4.AddAttribute(482, "class", "dropdown-item d-flex justify-content-between " + (!IsContainer(item.OriginalFileExtension) && (item.State == DocumentState.New || item.State == DocumentState.Queued) ? string.Empty : "disabled"));
                                // AnonymizeDocument gets the document id and DossierId. The lambda
                                // awaits it, so Blazor renders again when it finishes.
                                __builder4.AddAttribute(483, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AnonymizeDocument(item.DocumentId, DossierId)));
                                __builder4.AddAttribute(484, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(485, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tAnonimiseer<i class=\"bi-play\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(486, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(487, "li");
                            __builder3.AddAttribute(488, "b-llpnwasrrm");
                            __builder3.OpenElement(489, "button");
                            // Validate is enabled for non-container documents ready for validation,
                            // saved or finished, which is the same rule the removed branch applies
                            // to OriginalState.
                            __builder3.AddAttribute(490, "class", "dropdown-item d-flex justify-content-between " + (!IsContainer(item.OriginalFileExtension) && CanBeValidated(item.State) ? string.Empty : "disabled"));
                            // GoToManualValidation is still bound when the item carries the
                            // disabled class; only Bootstrap's pointer-events rule stops the
                            // click.
                            __builder3.AddAttribute(491, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToManualValidation(item.DocumentId)));
                            __builder3.AddAttribute(492, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(493, "\r\n                                            Valideer<i class=\"bi-list-check\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(494, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                            // Op slot and Afgerond exclude each other by state, since Op slot
                            // needs Anonymized and Afgerond needs Locked, and both are limited to
                            // tenant administrators and coordinators. A document in any other
                            // state shows neither.
                            __builder3.OpenComponent<AuthorizeView>(495);
                            __builder3.AddComponentParameter(496, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
                            __builder3.AddAttribute(497, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                // Locking is offered only for finished (Anonymized) documents.
                                if (item.State == DocumentState.Anonymized) {
                                    __builder4.OpenElement(498, "li");
                                    __builder4.AddAttribute(499, "b-llpnwasrrm");
                                    __builder4.OpenElement(500, "button");
                                    __builder4.AddAttribute(501, "class", "dropdown-item d-flex justify-content-between");
                                    __builder4.AddAttribute(502, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LockDocument(item.DocumentId)));
                                    __builder4.AddAttribute(503, "b-llpnwasrrm");
                                    __builder4.AddMarkupContent(504, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tOp slot <i class=\"bi-lock\" b-llpnwasrrm></i>");
                                    __builder4.CloseElement();
                                    __builder4.CloseElement();
                                }
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(505, "\r\n\t\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenComponent<AuthorizeView>(506);
                            __builder3.AddComponentParameter(507, "Roles", "IsTenantAdministrator, IsTenantCoordinator");
                            __builder3.AddAttribute(508, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                // Afgerond passes this row's id to UnlockDocument and appears only
                                // for a Locked document.
                                if (item.State == DocumentState.Locked) {
                                    __builder4.OpenElement(509, "li");
                                    __builder4.AddAttribute(510, "b-llpnwasrrm");
                                    __builder4.OpenElement(511, "button");
                                    __builder4.AddAttribute(512, "class", "dropdown-item d-flex justify-content-between");
                                    __builder4.AddAttribute(513, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnlockDocument(item.DocumentId)));
                                    __builder4.AddAttribute(514, "b-llpnwasrrm");
                                    __builder4.AddMarkupContent(515, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tAfgerond <i class=\"bi-unlock\" b-llpnwasrrm></i>");
                                    __builder4.CloseElement();
                                    __builder4.CloseElement();
                                }
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(516, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenComponent<AuthorizeView>(517);
                            __builder3.AddComponentParameter(518, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
                            __builder3.AddAttribute(519, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                // Here the admin roles can run RecoverFaultyDocument on an
                                // Anonymized document. It is the same handler the error menu uses
                                // for Error and Failure documents.
                                if (item.State == DocumentState.Anonymized) {
                                    __builder4.OpenElement(520, "li");
                                    __builder4.AddAttribute(521, "b-llpnwasrrm");
                                    __builder4.OpenElement(522, "button");
                                    __builder4.AddAttribute(523, "class", "dropdown-item d-flex justify-content-between");
                                    __builder4.AddAttribute(524, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RecoverFaultyDocument(item.DocumentId)));
                                    __builder4.AddAttribute(525, "b-llpnwasrrm");
                                    __builder4.AddMarkupContent(526, "\r\n                                                    Repareer<i class=\"bi-tools\" b-llpnwasrrm></i>");
                                    __builder4.CloseElement();
                                    __builder4.CloseElement();
                                }
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(527, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(528, "li");
                            __builder3.AddAttribute(529, "b-llpnwasrrm");
                            __builder3.OpenElement(530, "button");
                            // Same rename rule as in the error menu: Processing, Validating or
                            // Anonymized add the disabled class.
                            __builder3.AddAttribute(531, "class", "dropdown-item d-flex justify-content-between " + (item.State == DocumentState.Processing ||
                                                                                                               item.State == DocumentState.Validating ||
                                                                                                               item.State == DocumentState.Anonymized ? "disabled" : string.Empty));
                            __builder3.AddAttribute(532, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditFileNameDialog(item.DocumentId)));
                            __builder3.AddAttribute(533, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(534, "\r\n                                            Bestandsnaam<i class=\"bi-alphabet\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            // In this menu Verwijder uit subset needs only a non-empty SubsetId;
                            // the route comparison the other two menus make is not applied.
                            if (SubsetId != null && SubsetId != Guid.Empty) {
                                __builder3.OpenElement(535, "li");
                                __builder3.AddAttribute(536, "b-llpnwasrrm");
                                __builder3.OpenElement(537, "button");
                                __builder3.AddAttribute(538, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(539, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromSubset(item.DocumentId)));
                                __builder3.AddAttribute(540, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(541, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tVerwijder uit subset\r\n                                                <i class=\"ms-3 bi-folder-minus\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.OpenComponent<AuthorizeView>(542);
                            __builder3.AddComponentParameter(543, "Roles", "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsGlobalAdmin, IsIdpTenantAdmin");
                            __builder3.AddAttribute(544, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                __builder4.OpenElement(545, "li");
                                __builder4.AddAttribute(546, "b-llpnwasrrm");
                                __builder4.OpenElement(547, "button");
                                // The parentheses group the three states before &&. The item is
                                // disabled only when the state is Processing, Validating or
                                // Anonymized and _isPrivileged is false; otherwise it gets
                                // text-danger. An Anonymized document is disabled for a user who
                                // is not privileged and red and clickable for one who is, and a
                                // New document is red for both.
                                __builder4.AddAttribute(548, "class", "dropdown-item d-flex justify-content-between " + ((item.State == DocumentState.Processing ||
                                                                                                                    item.State == DocumentState.Validating ||
                                                                                                                    item.State == DocumentState.Anonymized)
                                                                                                                    && !_isPrivileged ? "disabled" : "text-danger"));
                                __builder4.AddAttribute(549, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowConfirmDeleteDialog([item.DocumentId], DossierId, SubsetId, true)));
                                __builder4.AddAttribute(550, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(551, "\r\n                                                Verwijder<i class=\"bi-trash3\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            // Gerelateerd appears only when HasEmailCluster is true and passes the
                            // id to GoToEmailPage.
                            if (item.HasEmailCluster) {
                                __builder3.OpenElement(552, "li");
                                __builder3.AddAttribute(553, "b-llpnwasrrm");
                                __builder3.OpenElement(554, "button");
                                __builder3.AddAttribute(555, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(556, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToEmailPage(item.DocumentId)));
                                __builder3.AddAttribute(557, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(558, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tGerelateerd<i class=\"bi-link\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            // Opmerkingen uses the same HasPageComments test that shows the
                            // comment pill beside the button.
                            if (item.HasPageComments) {
                                __builder3.OpenElement(559, "li");
                                __builder3.AddAttribute(560, "b-llpnwasrrm");
                                __builder3.OpenElement(561, "button");
                                __builder3.AddAttribute(562, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(563, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToCommentPage(item.DocumentId)));
                                __builder3.AddAttribute(564, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(565, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tOpmerkingen<i class=\" bi-chat-left\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.AddMarkupContent(566, "<li b-llpnwasrrm><hr class=\"dropdown-divider\" b-llpnwasrrm></li>\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenComponent<AuthorizeView>(567);
                            __builder3.AddComponentParameter(568, "Roles", "IsIdpTenantAdmin, IsGlobalAdmin");
                            // History stays limited to the two admin roles in every menu, while
                            // Structuur after it is open to all five roles.
                            __builder3.AddAttribute(569, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                                __builder4.OpenElement(570, "li");
                                __builder4.AddAttribute(571, "b-llpnwasrrm");
                                __builder4.OpenElement(572, "button");
                                __builder4.AddAttribute(573, "class", "dropdown-item d-flex justify-content-between");
                                __builder4.AddAttribute(574, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentActivitiesDialog(DossierId, item.DocumentId)));
                                __builder4.AddAttribute(575, "b-llpnwasrrm");
                                __builder4.AddMarkupContent(576, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tHistoriek<i class=\"bi-hourglass-split\" b-llpnwasrrm></i>");
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(577, "\r\n                                                ");
                            __builder3.OpenElement(578, "li");
                            __builder3.AddAttribute(579, "b-llpnwasrrm");
                            __builder3.OpenElement(580, "button");
                            __builder3.AddAttribute(581, "class", "dropdown-item d-flex justify-content-between");
                            __builder3.AddAttribute(582, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDocumentStructureDialog(item.DocumentId)));
                            __builder3.AddAttribute(583, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(584, "\r\n                                                        Structuur<i class=\"bi-diagram-3\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(585, "\r\n\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(586, "i");
                            __builder3.AddAttribute(587, "class", "bi bi-circle-fill text-danger comment-pill " + (item.HasPageComments ? "" : "invisible"));
                            __builder3.AddAttribute(588, "data-bs-toggle", "tooltip");
                            __builder3.AddAttribute(589, "data-bs-placement", "top");
                            __builder3.AddAttribute(590, "data-bs-title", "Er is een opmerking op dit document.");
                            __builder3.AddAttribute(591, "b-llpnwasrrm");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }));
                        // NotAuthorized covers users without any of the five roles, including
                        // users who are not signed in. Their menu has only Valideer and, when
                        // there are page comments, Opmerkingen.
                        __builder2.AddAttribute(592, "NotAuthorized", (RenderFragment<AuthenticationState>)((outerAuth) => (__builder3) => {
                            __builder3.OpenElement(593, "div");
                            __builder3.AddAttribute(594, "class", "d-flex align-items-center justify-content-end evvivia-nowrap");
                            __builder3.AddAttribute(595, "b-llpnwasrrm");
                            __builder3.OpenElement(596, "div");
                            __builder3.AddAttribute(597, "class", "dropdown position_initial d-inline-flex align-items-center");
                            __builder3.AddAttribute(598, "b-llpnwasrrm");
                            __builder3.OpenElement(599, "button");
                            __builder3.AddAttribute(600, "type", "button");
                            __builder3.AddAttribute(601, "aria-label", "Documentacties");
                            __builder3.AddAttribute(602, "class", "btn btn-sm border-0 rounded-circle p-0 d-flex align-items-center justify-content-center " + (item.HasPageComments ? "pe-0" : ""));
                            __builder3.AddAttribute(603, "data-bs-toggle", "dropdown");
                            __builder3.AddAttribute(604, "aria-expanded", "false");
                            __builder3.AddAttribute(605, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(606, "<i class=\"bi-three-dots-vertical\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(607, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(608, "ul");
                            __builder3.AddAttribute(609, "class", CutMode ? "evvivia-hidden" : "dropdown-menu");
                            __builder3.AddAttribute(610, "b-llpnwasrrm");
                            __builder3.OpenElement(611, "li");
                            __builder3.AddAttribute(612, "b-llpnwasrrm");
                            __builder3.OpenElement(613, "button");
                            // Valideer follows the same rule as in the full menu: enabled only for
                            // a document that is not a container and whose current state passes
                            // CanBeValidated.
                            __builder3.AddAttribute(614, "class", "dropdown-item d-flex justify-content-between " + (!IsContainer(item.OriginalFileExtension) && CanBeValidated(item.State) ? string.Empty : "disabled"));
                            __builder3.AddAttribute(615, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToManualValidation(item.DocumentId)));
                            __builder3.AddAttribute(616, "b-llpnwasrrm");
                            __builder3.AddMarkupContent(617, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tValideer<i class=\"bi-list-check\" b-llpnwasrrm></i>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            if (item.HasPageComments) {
                                __builder3.OpenElement(618, "li");
                                __builder3.AddAttribute(619, "b-llpnwasrrm");
                                __builder3.OpenElement(620, "button");
                                __builder3.AddAttribute(621, "class", "dropdown-item d-flex justify-content-between");
                                __builder3.AddAttribute(622, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToCommentPage(item.DocumentId)));
                                __builder3.AddAttribute(623, "b-llpnwasrrm");
                                __builder3.AddMarkupContent(624, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tOpmerkingen<i class=\" bi-chat-left\" b-llpnwasrrm></i>");
                                __builder3.CloseElement();
                                __builder3.CloseElement();
                            }
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(625, "\r\n\t\t\t\t\t\t\t\t\t\t");
                            __builder3.OpenElement(626, "i");
                            __builder3.AddAttribute(627, "class", "bi bi-circle-fill text-danger comment-pill " + (item.HasPageComments ? "" : "invisible"));
                            __builder3.AddAttribute(628, "data-bs-toggle", "tooltip");
                            __builder3.AddAttribute(629, "data-bs-placement", "top");
                            __builder3.AddAttribute(630, "data-bs-title", "Er is een opmerking op dit document.");
                            __builder3.AddAttribute(631, "b-llpnwasrrm");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }));
                        __builder2.CloseComponent();
                    }
                    __builder2.CloseElement();
                }, 632,
                (__builder2) => {
                    // The footer renders the action bar named by the TActionBar type argument
                    // through DynamicComponent, which creates a component of that type and applies
                    // ActionBarParameters to it by name. Each key in ActionBarParameters must
                    // match a parameter of that type, or setting the parameters throws.
                    __builder2.OpenComponent<DynamicComponent>(633);
                    __builder2.AddComponentParameter(634, "Type", typeof(TActionBar));
                    __builder2.AddComponentParameter(635, "Parameters", ActionBarParameters);
                    __builder2.CloseComponent();
                });
            // These two calls close the overlay container and then the table-wrapper div, in the
            // reverse order of opening.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(636, "\r\n\r\n");
            // The dialogs are siblings of the table wrapper, so there is one of each per table,
            // not one per row. Each is shown through IsVisible, read from a boolean field on every
            // render, and reports back through CloseCallBack.
            __builder.OpenComponent<Brateria.DossierManager.Portal.Documents.Components.EditFileNameDialog>(637);
            __builder.AddComponentParameter(638, "IsVisible", (global::System.Object)(_showEditFileNameDialog));
            __builder.AddComponentParameter(639, "CloseCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, EditFileNameDialogClosed)));
            // After a rename is submitted, OnSubmitCallBack reloads the list through
            // RefreshDocuments(false); both delete dialogs use the same call.
            __builder.AddComponentParameter(640, "OnSubmitCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => RefreshDocuments(false))));
            // The reference capture sets _editFileNameDialog only after this component has
            // rendered, so the field is null during the first render and in any code that runs
            // before it.
            __builder.AddComponentReferenceCapture(641, (__value) => {
                _editFileNameDialog = (Brateria.DossierManager.Portal.Documents.Components.EditFileNameDialog)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(642, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Documents.Components.DocumentActivitiesDialog>(643);
            // The activities dialog has a close callback but no submit callback, so closing it
            // never reloads the list.
            __builder.AddComponentParameter(644, "IsVisible", (global::System.Object)(_showDocumentActivitiesDialog));
            __builder.AddComponentParameter(645, "CloseCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, DocumentActivitiesDialogClosed)));
            __builder.AddComponentReferenceCapture(646, (__value) => {
                _documentActivitiesDialog = (Brateria.DossierManager.Portal.Documents.Components.DocumentActivitiesDialog)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(647, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Documents.Components.DocumentStructureDialog>(648);
            // The structure dialog is likewise shown through its flag and closed through
            // DocumentStructureDialogClosed, with no reload of the list.
            __builder.AddComponentParameter(649, "IsVisible", (global::System.Object)(_showDocumentStructureDialog));
            __builder.AddComponentParameter(650, "CloseCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, DocumentStructureDialogClosed)));
            __builder.AddComponentReferenceCapture(651, (__value) => {
                _documentStructureDialog = (Brateria.DossierManager.Portal.Documents.Components.DocumentStructureDialog)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(652, "\r\n");
            // RenviRo gets no parameters here; the instance is only captured into _toast, through
            // which other methods reach it.
            __builder.OpenComponent<Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo.RenviRo>(653);
            __builder.AddComponentReferenceCapture(654, (__value) => {
                _toast = (Brateria.DossierManager.Portal.ComponentLibrary.Components.RenviRo.RenviRo)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(655, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Documents.Components.ConfirmDeleteDocumentsDialog>(656);
            // The soft-delete dialog is shown through _showConfirmDeleteDocumentsDialog, and
            // ConfirmDeleteDialogClosed handles its closing.
            __builder.AddComponentParameter(657, "IsVisible", (global::System.Object)(_showConfirmDeleteDocumentsDialog));
            __builder.AddComponentParameter(658, "CloseCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ConfirmDeleteDialogClosed)));
            __builder.AddComponentParameter(659, "OnSubmitCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => RefreshDocuments(false))));
            __builder.AddComponentReferenceCapture(660, (__value) => {
                _confirmDeleteDocumentsDialog = (Brateria.DossierManager.Portal.Documents.Components.ConfirmDeleteDocumentsDialog)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(661, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Documents.Components.ConfirmHardDeleteDocumentsDialog>(662);
            // The hard-delete dialog has its own flag and close handler, so both delete dialogs
            // can be shown or closed independently.
            __builder.AddComponentParameter(663, "IsVisible", (global::System.Object)(_showConfirmHardDeleteDocumentsDialog));
            __builder.AddComponentParameter(664, "CloseCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ConfirmHardDeleteDialogClosed)));
            __builder.AddComponentParameter(665, "OnSubmitCallBack", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => RefreshDocuments(false))));
            __builder.AddComponentReferenceCapture(666, (__value) => {
                _confirmHardDeleteDocumentsDialog = (Brateria.DossierManager.Portal.Documents.Components.ConfirmHardDeleteDocumentsDialog)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(667, "\r\n");
            // SelectionExportDialogHost gets no parameters and is used only through the captured
            // _selectionExportDialogHost reference.
            __builder.OpenComponent<Brateria.DossierManager.Portal.Exports.Components.SelectionExportDialogHost>(668);
            __builder.AddComponentReferenceCapture(669, (__value) => {
                _selectionExportDialogHost = (Brateria.DossierManager.Portal.Exports.Components.SelectionExportDialogHost)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(670, "\r\n");
            __builder.OpenComponent<Brateria.DossierManager.Portal.Common.Components.Popup.Popup>(671);
            // The preview popup opens while _showDocument is true, and CloseDocumentPreview
            // receives a bool when the popup closes.
            __builder.AddComponentParameter(672, "IsOpen", (global::System.Object)(_showDocument));
            __builder.AddComponentParameter(673, "OnClose", (global::System.Object)(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, CloseDocumentPreview)));
            __builder.AddAttribute(674, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(675, "div");
                __builder2.AddAttribute(676, "class", "no-toolbar ");
                __builder2.AddAttribute(677, "b-llpnwasrrm");
                // The PDF viewer is created only once _pdfData is non-null. Until then the open
                // popup shows an empty no-toolbar div, and a Height of 100% lets the viewer fill
                // that div.
                if (_pdfData != null) {
                    __builder2.OpenComponent<Telerik.Blazor.Components.TelerikPdfViewer>(678);
                    __builder2.AddComponentParameter(679, "Class", (object)"custom-toolbar");
                    __builder2.AddComponentParameter(680, "Data", (object)(_pdfData));
                    __builder2.AddComponentParameter(681, "Height", (object)"100%");
                    __builder2.AddAttribute(682, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<Telerik.Blazor.Components.PdfViewerToolBar>(683);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
