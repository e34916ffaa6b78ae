// Browser VR sensor: the hidden frame reports the device's orientation to the VR control
// (parentID) on the server, or that the browser has no orientation events.
function OzBrowserVrIFrameOnload(frameID, parentID) {
    if (!window.DeviceOrientationEvent) { clientAction(parentID, 'ca=NotSupported'); return; }
    window.addEventListener('deviceorientation', function (e) {
        if (e.alpha == null && e.beta == null && e.gamma == null) return;
        clientAction(parentID, 'ca=DeviceOrientation&x=' + (e.beta || 0) + '&y=' + (e.gamma || 0) + '&z=' + (e.alpha || 0));
    });
}
