// Browser orientation sensor: reports the device's orientation to its control on the server
// (x = beta, y = gamma, z = alpha, in degrees), or that the browser has no orientation events.
function InitOrientationSensor(id, logEvents) {
    if (!window.DeviceOrientationEvent) { clientAction(id, 'ca=NotSupported'); return; }
    window.addEventListener('deviceorientation', function (e) {
        if (e.alpha == null && e.beta == null && e.gamma == null) return;
        if (logEvents == 'True') console.log('deviceorientation', e.alpha, e.beta, e.gamma);
        clientAction(id, 'ca=DeviceOrientation&x=' + (e.beta || 0) + '&y=' + (e.gamma || 0) + '&z=' + (e.alpha || 0));
    });
}
