// Functions the portal's components call through JS interop (IJSRuntime).
(function () {
    "use strict";

    // Tooltips: an element with data-bs-toggle="tooltip" shows its data-bs-title on hover.
    let tooltipElement = null;

    function showTooltip(event) {
        const target = event.currentTarget;
        const text = target.getAttribute("data-bs-title") || target.getAttribute("data-tooltip-text");
        if (!text) {
            return;
        }
        hideTooltip();
        tooltipElement = document.createElement("div");
        tooltipElement.className = "portal-tooltip";
        tooltipElement.textContent = text;
        document.body.appendChild(tooltipElement);
        const rect = target.getBoundingClientRect();
        const placement = target.getAttribute("data-bs-placement") || "top";
        const tipRect = tooltipElement.getBoundingClientRect();
        let top = placement === "bottom" ? rect.bottom + 6 : rect.top - tipRect.height - 6;
        let left = rect.left + (rect.width - tipRect.width) / 2;
        tooltipElement.style.top = Math.max(0, top + window.scrollY) + "px";
        tooltipElement.style.left = Math.max(0, left + window.scrollX) + "px";
    }

    function hideTooltip() {
        if (tooltipElement) {
            tooltipElement.remove();
            tooltipElement = null;
        }
    }

    function attachTooltip(element) {
        if (element.__portalTooltip) {
            return;
        }
        element.__portalTooltip = true;
        element.addEventListener("mouseenter", showTooltip);
        element.addEventListener("mouseleave", hideTooltip);
        element.addEventListener("click", hideTooltip);
    }

    function detachTooltip(element) {
        if (!element.__portalTooltip) {
            return;
        }
        element.removeEventListener("mouseenter", showTooltip);
        element.removeEventListener("mouseleave", hideTooltip);
        element.removeEventListener("click", hideTooltip);
        delete element.__portalTooltip;
    }

    window.initializeTooltips = function () {
        document.querySelectorAll('[data-bs-toggle="tooltip"]').forEach(attachTooltip);
    };

    window.refreshTooltips = function () {
        hideTooltip();
        window.initializeTooltips();
    };

    window.cleanupTooltips = function () {
        hideTooltip();
        document.querySelectorAll('[data-bs-toggle="tooltip"]').forEach(detachTooltip);
    };

    // Overflow tooltips: text cut off by its box gets the full text as a tooltip.
    function setOverflowTooltip(element, text) {
        if (!element) {
            return;
        }
        if (element.scrollWidth > element.clientWidth) {
            element.setAttribute("data-bs-toggle", "tooltip");
            element.setAttribute("data-bs-title", text || element.textContent || "");
            attachTooltip(element);
        } else if (element.getAttribute("data-bs-toggle") === "tooltip") {
            detachTooltip(element);
            element.removeAttribute("data-bs-toggle");
            element.removeAttribute("data-bs-title");
        }
    }

    window.initOverflowTooltip = function (element, text) {
        setOverflowTooltip(element, text);
    };

    window.initOverflowTooltips = function (selector) {
        document.querySelectorAll(selector).forEach(function (element) {
            setOverflowTooltip(element, element.textContent);
        });
    };

    // Downloads.
    function saveBlob(fileName, blob) {
        const url = URL.createObjectURL(blob);
        const anchor = document.createElement("a");
        anchor.href = url;
        anchor.download = fileName || "";
        document.body.appendChild(anchor);
        anchor.click();
        anchor.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 1000);
    }

    // A DotNetStreamReference from the server.
    window.downloadFileFromStream = async function (fileName, contentStreamReference) {
        const arrayBuffer = await contentStreamReference.arrayBuffer();
        saveBlob(fileName, new Blob([arrayBuffer]));
    };

    // A byte[] from the server arrives as base64 text or as a Uint8Array.
    window.brateriaBlazorDownloadFile = function (fileName, content) {
        let bytes = content;
        if (typeof content === "string") {
            const binary = atob(content);
            bytes = new Uint8Array(binary.length);
            for (let i = 0; i < binary.length; i++) {
                bytes[i] = binary.charCodeAt(i);
            }
        }
        saveBlob(fileName, new Blob([bytes], { type: "application/octet-stream" }));
    };

    window.downloadJsonFile = function (fileName, json) {
        saveBlob(fileName, new Blob([json], { type: "application/json" }));
    };

    window.startBrowserDownload = function (url) {
        const anchor = document.createElement("a");
        anchor.href = url;
        anchor.setAttribute("download", "");
        document.body.appendChild(anchor);
        anchor.click();
        anchor.remove();
    };

    // One hidden frame per url, so the browser runs every download instead of only the last.
    window.startMultipleBrowserDownloads = function (urls) {
        (urls || []).forEach(function (url, index) {
            setTimeout(function () {
                const frame = document.createElement("iframe");
                frame.style.display = "none";
                frame.src = url;
                document.body.appendChild(frame);
                setTimeout(function () { frame.remove(); }, 60000);
            }, index * 500);
        });
    };

    window.openInNewTab = function (url) {
        window.open(url, "_blank", "noopener");
    };

    // Menus of the markup's data-bs-toggle="dropdown" buttons: a toggle opens or closes its menu,
    // any other click or a scroll closes the open ones.
    function closeMenus(except) {
        document.querySelectorAll(".dropdown-menu.show").forEach(function (open) {
            if (open !== except) {
                open.classList.remove("show");
            }
        });
    }

    // An open menu is placed beside its toggle within the window, so a scrolling table doesn't cut it off.
    function placeMenu(toggle, menu) {
        const rect = toggle.getBoundingClientRect();
        menu.style.position = "fixed";
        const left = rect.left + menu.offsetWidth > window.innerWidth ? rect.right - menu.offsetWidth : rect.left;
        const top = rect.bottom + menu.offsetHeight > window.innerHeight ? rect.top - menu.offsetHeight : rect.bottom;
        menu.style.left = Math.max(0, left) + "px";
        menu.style.top = Math.max(0, top) + "px";
    }

    document.addEventListener("click", function (event) {
        const toggle = event.target.closest ? event.target.closest('[data-bs-toggle="dropdown"]') : null;
        const menu = toggle ? toggle.parentElement.querySelector(":scope > .dropdown-menu") : null;
        closeMenus(menu);
        if (menu) {
            const opened = menu.classList.toggle("show");
            toggle.setAttribute("aria-expanded", opened ? "true" : "false");
            if (opened) {
                placeMenu(toggle, menu);
            }
        }
    });
    document.addEventListener("scroll", function () { closeMenus(null); }, true);

    // While a dropdown in the document table is open the table pauses its refresh.
    window.setupDropdownListeners = function (dotNetRef) {
        document.querySelectorAll(".dropdown, .k-dropdownbutton, details.dropdown").forEach(function (dropdown) {
            if (dropdown.__portalDropdown) {
                return;
            }
            dropdown.__portalDropdown = true;
            dropdown.addEventListener("focusin", function () { dotNetRef.invokeMethodAsync("PauseRefresh"); });
            dropdown.addEventListener("focusout", function (event) {
                if (!dropdown.contains(event.relatedTarget)) {
                    dotNetRef.invokeMethodAsync("ResumeRefresh");
                }
            });
        });
    };

    // Drag-and-drop between two lists: the top and bottom of each item of a list.
    window.duallist = {
        getItemRects: function (listElement) {
            if (!listElement) {
                return [];
            }
            return Array.from(listElement.children).map(function (item) {
                const rect = item.getBoundingClientRect();
                return [rect.top, rect.bottom];
            });
        }
    };

    // Loads the next page when the sentinel below the throughput list scrolls into view.
    const throughputObservers = new WeakMap();
    window.dossierThroughputSelection = {
        observe: function (sentinel, dotNetRef) {
            if (!sentinel) {
                return;
            }
            window.dossierThroughputSelection.disconnect(sentinel);
            const observer = new IntersectionObserver(function (entries) {
                if (entries.some(function (entry) { return entry.isIntersecting; })) {
                    dotNetRef.invokeMethodAsync("LoadMoreThroughputDossiers");
                }
            });
            observer.observe(sentinel);
            throughputObservers.set(sentinel, observer);
        },
        disconnect: function (sentinel) {
            if (!sentinel) {
                return;
            }
            const observer = throughputObservers.get(sentinel);
            if (observer) {
                observer.disconnect();
                throughputObservers.delete(sentinel);
            }
        }
    };
})();
