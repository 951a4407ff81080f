/*
 * People Directory: the client script of the _layouts pages (create view, manage properties).
 * The list boxes of the create view page are changed here; the hidden fields next to them hold what the server
 * reads back on postback: the values of the destination list joined by ';' (a ';' inside a value written as
 * '!@#EscapeQM#@!'), the chosen sort field, and the fields that cannot be sorted by.
 */

var VelnoVoDelimiter = ';';
var VelnoVoEscapedDelimiter = '!@#EscapeQM#@!';

/* The element with this id. */
function VelnoVoElement(id) {
    return document.getElementById(id);
}

/* Whether an option is a field every view has (marked with a single '*'): it stays in the destination list. */
function VelnoVoIsDefaultOption(option) {
    var text = option.text;
    return text.length > 0 && text.charAt(text.length - 1) === '*' && !(text.length > 1 && text.charAt(text.length - 2) === '*');
}

/* Writes the values of a list into its hidden field. */
function VelnoVoWriteHidden(list, hiddenId) {
    var hidden = VelnoVoElement(hiddenId);
    var values = [];
    var i;
    if (hidden === null) {
        return;
    }
    for (i = 0; i < list.options.length; i++) {
        values.push(list.options[i].value.split(VelnoVoDelimiter).join(VelnoVoEscapedDelimiter));
    }
    hidden.value = values.join(VelnoVoDelimiter);
}

/* Moves the selected options of one list to the end of another (default options stay when asked); returns the moved ones. */
function VelnoVoMoveSelected(from, to, keepDefaults) {
    var moved = [];
    var i;
    var option;
    for (i = 0; i < from.options.length; i++) {
        option = from.options[i];
        if (option.selected && !(keepDefaults && VelnoVoIsDefaultOption(option))) {
            moved.push(option);
        }
    }
    for (i = 0; i < moved.length; i++) {
        from.removeChild(moved[i]);
        moved[i].selected = false;
        to.appendChild(moved[i]);
    }
    return moved;
}

/* Whether a field is among the fields that cannot be sorted by (a ';' separated list). */
function VelnoVoIsExcludedFromSort(value, excludeSort) {
    var list = (VelnoVoDelimiter + excludeSort + VelnoVoDelimiter).toLowerCase();
    return list.indexOf(VelnoVoDelimiter + value.toLowerCase() + VelnoVoDelimiter) !== -1;
}

/* Create view page: adds the selected available filters to the selected filters. */
function AddItemToFilterDestination(sourceId, destinationId, hiddenId) {
    var destination = VelnoVoElement(destinationId);
    VelnoVoMoveSelected(VelnoVoElement(sourceId), destination, false);
    VelnoVoWriteHidden(destination, hiddenId);
    return false;
}

/* Create view page: takes the selected filters (not the default ones) back to the available filters. */
function RemoveItemFromFilterDestination(sourceId, destinationId, hiddenId) {
    var destination = VelnoVoElement(destinationId);
    VelnoVoMoveSelected(destination, VelnoVoElement(sourceId), true);
    VelnoVoWriteHidden(destination, hiddenId);
    return false;
}

/* Create view page: adds the selected available columns to the displayed columns, and the sortable ones to the sort list. */
function AddItemToDisplayDestination(sourceId, destinationId, sortId, hiddenColumnsId, hiddenSortId, hiddenExcludeSortId) {
    var destination = VelnoVoElement(destinationId);
    var sort = VelnoVoElement(sortId);
    var excludeSort = VelnoVoElement(hiddenExcludeSortId);
    var moved = VelnoVoMoveSelected(VelnoVoElement(sourceId), destination, false);
    var i;
    for (i = 0; i < moved.length; i++) {
        if (!VelnoVoIsExcludedFromSort(moved[i].value, excludeSort === null ? '' : excludeSort.value)) {
            sort.options[sort.options.length] = new Option(moved[i].text, moved[i].value);
        }
    }
    VelnoVoWriteHidden(destination, hiddenColumnsId);
    return false;
}

/* Create view page: takes the selected displayed columns (not the default ones) back, and out of the sort list. */
function RemoveItemFromDisplayDestination(sourceId, destinationId, sortId, hiddenColumnsId, hiddenSortId) {
    var destination = VelnoVoElement(destinationId);
    var sort = VelnoVoElement(sortId);
    var hiddenSort = VelnoVoElement(hiddenSortId);
    var moved = VelnoVoMoveSelected(destination, VelnoVoElement(sourceId), true);
    var i;
    var j;
    for (i = 0; i < moved.length; i++) {
        for (j = sort.options.length - 1; j >= 0; j--) {
            if (sort.options[j].value === moved[i].value) {
                sort.remove(j);
            }
        }
    }
    if (hiddenSort !== null) {
        hiddenSort.value = sort.selectedIndex > -1 ? sort.options[sort.selectedIndex].value : '';
    }
    VelnoVoWriteHidden(destination, hiddenColumnsId);
    return false;
}

/* Create view page: moves the selected options one up; the first defaultCount options (the default fields) stay first. */
function MoveItemUp(listId, hiddenId, defaultCount) {
    var list = VelnoVoElement(listId);
    var first = parseInt(defaultCount, 10) || 0;
    var i;
    for (i = first + 1; i < list.options.length; i++) {
        if (list.options[i].selected && !list.options[i - 1].selected) {
            list.insertBefore(list.options[i], list.options[i - 1]);
        }
    }
    VelnoVoWriteHidden(list, hiddenId);
    return false;
}

/* Create view page: moves the selected options one down; the first defaultCount options (the default fields) stay first. */
function MoveItemDown(listId, hiddenId, defaultCount) {
    var list = VelnoVoElement(listId);
    var first = parseInt(defaultCount, 10) || 0;
    var i;
    for (i = list.options.length - 2; i >= first; i--) {
        if (list.options[i].selected && !list.options[i + 1].selected) {
            list.insertBefore(list.options[i + 1], list.options[i]);
        }
    }
    VelnoVoWriteHidden(list, hiddenId);
    return false;
}

/* Create view page: keeps the chosen sort field in its hidden field. */
function SortSelectionChange(sortList, hiddenSortId) {
    var hiddenSort = VelnoVoElement(hiddenSortId);
    if (hiddenSort !== null) {
        hiddenSort.value = sortList.selectedIndex > -1 ? sortList.options[sortList.selectedIndex].value : '';
    }
    return true;
}

/* Create view page: checks the form before it is submitted. */
function validateControls(viewNameId, defaultViewId, displayDestinationId, imageWidthId, pageSizeId) {
    var viewName = VelnoVoElement(viewNameId);
    var display = VelnoVoElement(displayDestinationId);
    var imageWidth = VelnoVoElement(imageWidthId);
    var pageSize = VelnoVoElement(pageSizeId);
    var width;
    if (viewName.value.replace(/^\s+|\s+$/g, '') === '') {
        alert('Please enter a view name.');
        viewName.focus();
        return false;
    }
    if (display.options.length === 0) {
        alert('Please select at least one column to display.');
        return false;
    }
    if (pageSize !== null && !/^\s*[1-9][0-9]*\s*$/.test(pageSize.value)) {
        alert('Please enter a page size greater than zero.');
        pageSize.focus();
        return false;
    }
    if (imageWidth !== null && !imageWidth.disabled) {
        width = /^\s*[0-9]+\s*$/.test(imageWidth.value) ? parseInt(imageWidth.value, 10) : -1;
        if (width < 40 || width > 100) {
            alert('Please enter an image width from 40 to 100.');
            imageWidth.focus();
            return false;
        }
    }
    return true;
}

/* Create view page: asks before the view is deleted. */
function ConfirmForDelete() {
    return confirm('Are you sure you want to delete this view?');
}

/* Manage properties page: a property name is needed to add a property. */
function validateForm(propertyNameId) {
    var propertyName = VelnoVoElement(propertyNameId);
    if (propertyName.value.replace(/^\s+|\s+$/g, '') === '') {
        alert('Please provide property name.');
        propertyName.focus();
        return false;
    }
    return true;
}
