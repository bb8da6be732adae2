/*
 * Edits a team held as a ';'-separated list of entries, each with five ':' fields: user id, mode,
 * value, function label and an ok flag. publishpeoples destroys the rows and builds one teamref
 * row per entry, getuis writes the rows back into that format, and saves keeps the current string
 * between the two. onadd and delete change saves and call publishpeoples again, while onchange
 * re-serialises after each edit unless freeze is set during a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Net.Http;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class teamlist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    public string saves;
    public pcloud cloud;
    bool freeze;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Rebuilds the function dropdown for the person picked in ddpeople. Each person option ends
    /// with ':::' and an index into cloud.p_users, so text ending ':::5' reads p_users[5], and one
    /// label is added for each of ACTOR, REGIS, AUTHOR and DIRECTOR that checkstatus finds in that
    /// user's status.
    /// </summary>
    public void onuserselect(teamref pirs, int pos, int userpos)
    {
        int l = pirs.ddpeople.value;
        if (l >= pirs.ddpeople.options.Count)
            return;
        string s = pirs.ddpeople.options[l].text;
        int p = s.IndexOf(":::");
        if (p >= 0) {
            int ll = -1;
            int.TryParse(s.Substring(p + 3), out ll);
            if (ll >= 0) {
                pirs.ddfunction.options = new List<UnityEngine.UI.Dropdown.OptionData>();

                if (pcloud.checkstatus(cloud.p_users[ll].status, "ACTOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Comédien";
                    pirs.ddfunction.options.Add(newOption);
                }
                if (pcloud.checkstatus(cloud.p_users[ll].status, "REGIS"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Régisseur";
                    pirs.ddfunction.options.Add(newOption);
                }
                if (pcloud.checkstatus(cloud.p_users[ll].status, "AUTHOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Auteur";
                    pirs.ddfunction.options.Add(newOption);
                }
                if (pcloud.checkstatus(cloud.p_users[ll].status, "DIRECTOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Metteur en scène";
                    pirs.ddfunction.options.Add(newOption);
                }
            }
        }
        // The function index is kept while still in range, else reset to 0; publishpeoples relies
        // on this to keep the label it picked, since it adds labels in the same order.
        Debug.Log(pirs.ddfunction.value);
        if (pirs.ddfunction.value < 0)
            pirs.ddfunction.value = 0;
        if (pirs.ddfunction.value >= pirs.ddfunction.options.Count)
            pirs.ddfunction.value = 0;
        pirs.ddfunction.captionText.text = pirs.ddfunction.options[pirs.ddfunction.value].text;
    }

    public void onchange(teamref pirs, int pos, int userpos)
    {
        // Controls of rows being built can raise change events; without this check they would
        // overwrite saves from a half-built row list.
        if (freeze)
            return;

        saves = getuis();
    }

    public void publishpeoples(string s)
    {
        freeze = true;

        // Destroy takes effect only at the end of the frame, so the old rows stay under
        // itemsparent until then; freeze keeps onchange from reading them through getuis.
        int i = itemsparent.transform.childCount - 1;
        for (; i >= 0; i--)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
        }

        saves = s;
        if (s == "")
        {
            freeze = false;
            return;
        }

        string[] x = s.Split(';');
        for (i = 0; i < x.Length; i++)
        {
            GameObject itor = Instantiate(itemmodel, itemsparent.transform);
            itor.SetActive(true);
            teamref pirs = itor.GetComponentInChildren<teamref>();

            // An entry with fewer than five fields makes pxs[3] or pxs[4] throw.
            string[] pxs = x[i].Split(':');
            int userid = -1;
            string function = "";
            int ok = 0;
            int.TryParse(pxs[0], out userid);
            function = pxs[3];
            int.TryParse(pxs[4], out ok);
            pirs.tgok.isOn = (ok == 1);

            pirs.pos = i;

            pirs.ddpeople.options = new List<UnityEngine.UI.Dropdown.OptionData>();

            // ddpeople lists only users that pass checkstatus for the four role codes, so its
            // index differs from the p_users index; peopleids keeps each option's user id at the
            // same index for getuis.
            int j;
            int userindex = -1;
            pirs.peopleids = new List<int>();
            pirs.ddfunction.value = -1;
            for (j = 0; j < cloud.p_users.Count; j++)
            {
                if (pcloud.checkstatus(cloud.p_users[j].status, new string[] { "REGIS", "ACTOR", "AUTHOR", "DIRECTOR" }))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    // The ':::' suffix carries j, the p_users index, for onuserselect to parse
                    // back.
                    newOption.text = cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname + "                                             :::" + j.ToString();
                    pirs.ddpeople.options.Add(newOption);

                    pirs.peopleids.Add(cloud.p_users[j].id);


                    // userindex is the p_users index of the saved user id, while ddpeople.value
                    // becomes that person's position in the filtered list.
                    if (cloud.p_users[j].id == userid)
                    {
                        userindex = j;
                        pirs.ddpeople.value = pirs.ddpeople.options.Count - 1;
                    }
                }
            }

            // If the saved id matches no listed user, mode, value and function keep the values
            // copied from itemmodel.
            if (userindex != -1)
            {
                int mode = 0;
                int.TryParse(pxs[1], out mode);
                pirs.userpos = userindex;
                pirs.ddmode.value = mode;
                pirs.ifvalue.text = pxs[2];

                pirs.ddfunction.options = new List<UnityEngine.UI.Dropdown.OptionData>();

                if (pcloud.checkstatus(cloud.p_users[userindex].status, "ACTOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Comédien";
                    pirs.ddfunction.options.Add(newOption);
                    // The function is restored by matching the saved label text; a label the
                    // user's status no longer allows leaves the value at -1, which onuserselect
                    // then resets to 0.
                    if (function == "Comédien")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if (pcloud.checkstatus(cloud.p_users[userindex].status, "REGIS"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Régisseur";
                    pirs.ddfunction.options.Add(newOption);
                    if (function == "Régisseur")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if (pcloud.checkstatus(cloud.p_users[userindex].status, "AUTHOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Auteur";
                    pirs.ddfunction.options.Add(newOption);
                    if (function == "Auteur")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if (pcloud.checkstatus(cloud.p_users[userindex].status, "DIRECTOR"))
                {
                    UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData();
                    newOption.text = "Metteur en scène";
                    pirs.ddfunction.options.Add(newOption);
                    if (function == "Metteur en scène")
                        pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
            }

            onuserselect(pirs, pirs.pos, pirs.userpos);
        }

        // Each row takes 40 units of height, so three entries give a content height of 120.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, x.Length * 40);

        freeze = false;
    }

    public void delete(int pos)
    {
        // Works on saves, not on the rows, so saves must match the rows on screen; a pos at or
        // past the entry count does nothing.
        string[] x = saves.Split(';');

        if (x.Length > pos)
        {
            List<string> xs = new List<string>(x);
            xs.RemoveAt(pos);
            x = xs.ToArray();
            saves = String.Join(';', x);

            publishpeoples(saves);
        }
    }

    public void onadd()
    {
        if (saves.Length > 0)
            saves += ";";
        // New entry: user id 1, mode 0, value 10, function text 0 matching no label, ok off;
        // publishpeoples selects user 1 only if that id is among the listed users.
        saves += "1:0:10:0:0";

        publishpeoples(saves);
    }

    public string getuis()
    {
        string res = "";

        for (int i = 0; i < itemsparent.transform.childCount; i++)
        {
            teamref pirs = itemsparent.transform.GetChild(i).gameObject.GetComponentInChildren<teamref>();
            if (res.Length > 0)
                res += ";";
            // peopleids[ddpeople.value] turns the dropdown position back into the user id that
            // publishpeoples read from field 0.
            res += pirs.peopleids[pirs.ddpeople.value].ToString();
            res += ":";
            res += pirs.ddmode.value.ToString();
            res += ":";
            // The value keeps no ':' or ';', which would shift the entry's fields.
            res += pirs.ifvalue.text.Replace(":", "").Replace(";", "");
            res += ":";
            res += (pirs.ddfunction.value == -1 ? "" : pirs.ddfunction.options[pirs.ddfunction.value].text);
            res += ":";
            res += (pirs.tgok.isOn ? "1" : "0");
        }

        return res;
    }
}
