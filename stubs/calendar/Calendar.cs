// Stand-in of the calendar widget that the agenda uses (Maything.UI.CalendarSchedulerUI), written
// from its callers: it keeps the items added, the day, month, year and week number, draws
// nothing, and lets the host select an item as a click would.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Maything.UI.CalendarSchedulerUI
{
    public class CalendarSchedulerData
    {
        public string title;
        public Color color;
        public int year, month, day;
        public bool allday;
        public int hour, minute;
        public string content;
        public int dtid;

        public CalendarSchedulerData(string title, Color color, int year, int month, int day, bool allday, int hour, int minute, string content, int dtid)
        {
            this.title = title;
            this.color = color;
            this.year = year;
            this.month = month;
            this.day = day;
            this.allday = allday;
            this.hour = hour;
            this.minute = minute;
            this.content = content;
            this.dtid = dtid;
        }

        public override string ToString() => $"{year}-{month:00}-{day:00} {hour:00}:{minute:00} {title} (dtid {dtid})";
    }

    public class CalendarSchedulerItem
    {
        public CalendarSchedulerData data;
    }

    public class CalendarSchedulerDaysControl
    {
        public CalendarSchedulerItem selectedItem;
        public void UpdateTheme() { }
        public void updatecells(int weeknum) { }
    }

    public class CalendarSchedulerUI : MonoBehaviour
    {
        public int day, month, year;
        public int weeknum;
        public List<CalendarSchedulerData> items = new();
        public CalendarSchedulerDaysControl daysControl = new();
        /// <summary>What the scene wires to a click on an item.</summary>
        public Action onitemselected;

        public void ClearItems() => items.Clear();

        public void AddItem(CalendarSchedulerData data) => items.Add(data);

        public void setweeksmode()
        {
            weeknum = ISOWeek.GetWeekOfYear(new DateTime(year, month, day));
        }

        /// <summary>Selects the item at index in the items added, as a click on it would.</summary>
        public void selectitem(int index)
        {
            daysControl.selectedItem = new CalendarSchedulerItem { data = items[index] };
            onitemselected?.Invoke();
        }
    }

    public class CalendarDropdown : MonoBehaviour
    {
        public int day, month, year;
        public TMP_Text textBox;
    }
}
