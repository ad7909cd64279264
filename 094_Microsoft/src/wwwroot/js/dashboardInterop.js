// Dashboard helpers.
window.dashboardInterop = {
    // scrollVideos(elementId, direction): scrolls the horizontal video strip one view width
    // back (-1) or forward (1).
    scrollVideos: function (elementId, direction) {
        var el = document.getElementById(elementId);
        if (!el) return;
        var step = el.clientWidth || 0;
        if (step <= 0) return;
        el.scrollBy({ left: (direction < 0 ? -1 : 1) * step, behavior: 'smooth' });
    }
};
