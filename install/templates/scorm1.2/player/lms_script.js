// SCORM 1.2 run-time calls for the player (index_lms.html). The player calls lmsSetResult when the
// learner has passed or failed; the publish fills in the statuses chosen in the LMS settings.
var PASS_STATUS = "%PASS_STATUS%";
var FAIL_STATUS = "%FAIL_STATUS%";
var API = null;

function findAPI(win) {
  var tries = 0;
  while (win.API == null && win.parent != null && win.parent != win && tries++ < 10) {
    win = win.parent;
  }
  return win.API;
}

function getAPI() {
  if (API == null) {
    API = findAPI(window);
    if (API == null && window.opener != null) {
      API = findAPI(window.opener);
    }
  }
  return API;
}

function lmsInitialize() {
  var api = getAPI();
  if (api == null) return "false";
  var result = api.LMSInitialize("");
  if (api.LMSGetValue("cmi.core.lesson_status") == "not attempted") {
    api.LMSSetValue("cmi.core.lesson_status", "incomplete");
  }
  return result;
}

function lmsSetScore(score) {
  var api = getAPI();
  if (api == null) return "false";
  return api.LMSSetValue("cmi.core.score.raw", String(score));
}

function lmsSetResult(passed) {
  var api = getAPI();
  if (api == null) return "false";
  api.LMSSetValue("cmi.core.lesson_status", passed ? PASS_STATUS : FAIL_STATUS);
  return api.LMSCommit("");
}

function lmsFinish() {
  var api = getAPI();
  if (api == null) return "false";
  return api.LMSFinish("");
}
