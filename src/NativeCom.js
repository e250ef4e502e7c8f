/*
 * The page half of the bridge to the native shell. NativeCom.exec sends "Name;arg0;arg1;..." to the
 * shell through window.external.notify; a function among the arguments is registered as a global
 * callback and sent by its name, which the shell calls with the command's results. The shell calls
 * deviceReady once the page has loaded; handlers given to NativeCom.onDeviceReady then run.
 */
var NativeCom = (function () {
    var nextCallback = 0;
    var readyHandlers = [];
    var isReady = false;

    function callbackName(fn) {
        var name = "NativeCom_callback" + (nextCallback++);
        window[name] = function () {
            fn.apply(null, arguments);
        };
        return name;
    }

    return {
        exec: function (command, args) {
            var parts = [command];
            for (var i = 0; args && i < args.length; i++) {
                parts.push(typeof args[i] === "function" ? callbackName(args[i]) : String(args[i]));
            }
            window.external.notify(parts.join(";"));
        },
        onDeviceReady: function (handler) {
            if (isReady) {
                handler();
            } else {
                readyHandlers.push(handler);
            }
        },
        ready: function () {
            isReady = true;
            while (readyHandlers.length > 0) {
                readyHandlers.shift()();
            }
        }
    };
})();

function deviceReady() {
    NativeCom.ready();
}
