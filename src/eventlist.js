/*
 * The page script, evaluated in the game's CoreUI1 window by PageCalls.Install. It defines
 * window.__sleventlist, whose apply runs on every check and sets the page to what it is given,
 * whatever the page showed before and after the game redraws the list: the events list held to
 * maxHeight and scrolled, important events moved up, and the event badge on the phone. Rows are
 * moved with the CSS order of their group, never in the DOM, so the DOM always keeps the game's
 * order and clearing the order brings it back.
 */
(function () {
  'use strict';

  /** The class of the badge this script adds, beside the game's own. */
  var BADGE_CLASS = 'sl-event-badge';
  var BADGE_COLOUR = 'rgb(52, 120, 220)';
  /** The badge's colour when an event text has a countdown. */
  var TIMED_COLOUR = 'rgb(255, 140, 0)';
  var HOURGLASS = '\u23F3';

  /** Ranks of a row: emergencies and the zombie wave, then running countdowns, then the rest. */
  var URGENT = 0, COUNTDOWN = 1, OTHER = 2;

  /** Seconds left on the row's countdown (h:mm:ss or mm:ss), or -1 when it shows none. */
  function secondsLeft(row) {
    var clock = row.querySelector('.countdown');
    if (!clock) return -1;
    var parts = clock.textContent.trim().split(':'), total = 0;
    for (var i = 0; i < parts.length; i++) {
      if (!/^\d+$/.test(parts[i])) return -1;
      total = total * 60 + parseInt(parts[i], 10);
    }
    return total;
  }

  function rank(row, left, settings) {
    if (row.classList.contains('emergency') || row.classList.contains('zombie-wave')) return URGENT;
    return settings.countdownOnTop && left > 0 ? COUNTDOWN : OTHER;
  }

  /** Orders each group's rows below its header; without importantOnTop, the game's order. */
  function order(list, settings) {
    var groups = list.querySelectorAll('.event-group');
    for (var g = 0; g < groups.length; g++) {
      var group = groups[g];
      group.style.display = 'flex';
      group.style.flexDirection = 'column';
      var rows = Array.prototype.slice.call(group.querySelectorAll(':scope > .event-row'));
      if (!settings.importantOnTop) {
        rows.forEach(function (row) { row.style.order = ''; });
        continue;
      }
      var ranked = rows.map(function (row, index) {
        var left = secondsLeft(row);
        return { row: row, index: index, left: left, rank: rank(row, left, settings) };
      });
      ranked.sort(function (a, b) {
        return a.rank - b.rank
          || (a.rank === COUNTDOWN && settings.soonestFirst ? a.left - b.left : 0)
          || a.index - b.index;
      });
      // The header keeps order 0, so it stays above every row.
      ranked.forEach(function (item, place) { item.row.style.order = String(place + 1); });
    }
  }

  /** Sets the badge on target to what badge says; false when there is no target to put it on. */
  function showBadge(doc, target, badge) {
    if (!target) return false;
    var mark = target.querySelector('.' + BADGE_CLASS);
    if (!badge.waiting) {
      if (mark) mark.remove();
      return true;
    }
    if (!mark) {
      mark = doc.createElement('span');
      mark.className = BADGE_CLASS;
      mark.style.cssText = 'position:absolute;left:-6px;top:-6px;padding:0 5px;border-radius:8px;'
        + 'color:#fff;font:bold 12px sans-serif;line-height:16px;pointer-events:none;';
      target.appendChild(mark);
    }
    mark.textContent = (badge.timed ? HOURGLASS : '') + badge.waiting;
    mark.style.background = badge.timed ? TIMED_COLOUR : BADGE_COLOUR;
    return true;
  }

  window.__sleventlist = {
    /** Applies settings {maxHeight, importantOnTop, countdownOnTop, soonestFirst} and badge {waiting, timed}; phone is the messages app's document or null. */
    apply: function (settings, badge, phone) {
      var list = document.querySelector('.event-list');
      if (!list) return 'unsupported: no events list (.event-list) in CoreUI1';
      list.style.maxHeight = settings.maxHeight + 'px';
      list.style.overflowY = 'auto';
      order(list, settings);
      var notes = [];
      if (!showBadge(document, document.querySelector('.phone-button'), badge)) notes.push('no phone button for the event badge');
      if (phone && !showBadge(phone, phone.querySelector('.sms-app-icon'), badge)) notes.push('no messages app icon for the event badge');
      return notes.length ? 'ok; ' + notes.join(', ') : 'ok';
    }
  };
})();
