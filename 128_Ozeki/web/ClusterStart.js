/*
 * The cluster's Start circle (OzGPC_ClusterStartStop), written for this build: a click shows the
 * circle disabled (its image and border colour) while the server starts the cluster; the server
 * sends the circles' new state when it has.
 */
function ClusterStartClick(imageId, disabledSrc, color, circleId) {
    var image = document.getElementById(imageId), circle = document.getElementById(circleId);
    if (image) image.src = disabledSrc;
    if (circle) circle.style.borderColor = color;
}
