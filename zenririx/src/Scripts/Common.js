// The common script every expression engine runs once before the expression (ScriptCache loads it
// from the library's manifest resource "<assembly name>.Scripts.Common.js"). Written for this
// build from what the expressions call: small helpers over placeholder values.

// True for null, undefined, an empty string or an empty array.
function isEmpty(value) {
    return value === null || value === undefined || value === '' || (Array.isArray(value) && value.length === 0);
}

// The value, or the fallback when the value is empty.
function ifEmpty(value, fallback) {
    return isEmpty(value) ? fallback : value;
}

// Left-pads a value with a character to a length (e.g. pad(7, 3, '0') is "007").
function pad(value, length, ch) {
    var s = String(value);
    while (s.length < length) { s = (ch || ' ') + s; }
    return s;
}
