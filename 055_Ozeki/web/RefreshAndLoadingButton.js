/*
 * An address book's Refresh button (OzGPC_RefreshAndLoadingButton), written for this build: a click
 * disables the button and shows the loading image while the server refreshes the book; the server
 * sends the button and the image back when the refresh has finished.
 */
function RefreshAndLoadingButton(buttonId, imageId) {
    var button = document.getElementById(buttonId), image = document.getElementById(imageId);
    if (button) button.disabled = true;
    if (image) image.style.visibility = 'visible';
}
