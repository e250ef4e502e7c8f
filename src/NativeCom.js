/*
 * The page half of the bridge to the native shell. The shell calls deviceReady once the page has
 * loaded.
 */
function deviceReady() {
}
