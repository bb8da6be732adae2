/*
 * Maps a ';'-separated rights string onto the first 14 child toggles and back. refresh switches
 * each toggle on from the codes pcloud.checkstatus finds in the string, letting higher codes also
 * switch on the toggles of lower ones, while getui rebuilds a string from the toggle states,
 * writing only the highest code of each group. Both methods find the toggles with
 * GetComponentsInChildren, so toggle i means the same right in both only while the child order
 * stays fixed.
 */
using UnityEngine;
using UnityEngine.UI;

public class status : MonoBehaviour
{
    string saves;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void refresh(string s)
    {
        saves = s;
        // Needs at least 14 Toggle children; with fewer, the indexing below throws.
        Toggle[] tgs = GetComponentsInChildren<Toggle>();

        // ALL turns on toggles 0 to 8 but none of 9 to 13, which follow only their own codes.
        tgs[0].isOn = pcloud.checkstatus(s, "ALL");
        tgs[1].isOn = pcloud.checkstatus(s, "RRESA") || pcloud.checkstatus(s, "SRESA") || pcloud.checkstatus(s, "XRESA") || pcloud.checkstatus(s, "ALL");
        tgs[2].isOn = pcloud.checkstatus(s, "SRESA") || pcloud.checkstatus(s, "XRESA") || pcloud.checkstatus(s, "ALL");
        // Toggle 3 is on for any of ARESA, RRESA, SRESA or XRESA; for example "SRESA;ACTOR" turns
        // on toggles 1, 2, 3 and 9.
        tgs[3].isOn = pcloud.checkstatus(s, "ARESA") || pcloud.checkstatus(s, "RRESA") || pcloud.checkstatus(s, "SRESA") || pcloud.checkstatus(s, "XRESA") || pcloud.checkstatus(s, "ALL");
        tgs[4].isOn = pcloud.checkstatus(s, "XRESA") || pcloud.checkstatus(s, "ALL");
        tgs[5].isOn = pcloud.checkstatus(s, "ASHOW") || pcloud.checkstatus(s, "XSHOW") || pcloud.checkstatus(s, "ALL");
        tgs[6].isOn = pcloud.checkstatus(s, "XSHOW") || pcloud.checkstatus(s, "ALL");
        tgs[7].isOn = pcloud.checkstatus(s, "STATS") || pcloud.checkstatus(s, "ALL");
        tgs[8].isOn = pcloud.checkstatus(s, "STATS2") || pcloud.checkstatus(s, "ALL");
        tgs[9].isOn = pcloud.checkstatus(s, "ACTOR");
        tgs[10].isOn = pcloud.checkstatus(s, "REGIS");
        tgs[11].isOn = pcloud.checkstatus(s, "AUTHOR");
        tgs[12].isOn = pcloud.checkstatus(s, "DIRECTOR");
        tgs[13].isOn = pcloud.checkstatus(s, "CASHIER");
    }

    public string getui()
    {
        string res = "";

        Toggle[] tgs = GetComponentsInChildren<Toggle>();

        // With toggle 0 on, only ALL is written for toggles 0 to 8, which is enough for refresh to
        // switch all of them back on.
        if (tgs[0].isOn) {
            if (res != "") res += ";";
            res += "ALL";
        }
        else
        {
            // Checked from highest to lowest (4, 2, 1, 3) so only one reservation right is
            // written.
            if (tgs[4].isOn)
            {
                if (res != "") res += ";";
                res += "XRESA";
            }
            else if (tgs[2].isOn)
            {
                if (res != "") res += ";";
                res += "SRESA";
            }
            else if (tgs[1].isOn)
            {
                if (res != "") res += ";";
                res += "RRESA";
            }
            else if (tgs[3].isOn)
            {
                if (res != "") res += ";";
                res += "ARESA";
            }

            // Toggle 6 outranks toggle 5, matching refresh, where XSHOW also turns on toggle 5.
            if (tgs[6].isOn)
            {
                if (res != "") res += ";";
                res += "XSHOW";
            }
            else if (tgs[5].isOn)
            {
                if (res != "") res += ";";
                res += "ASHOW";
            }

            if (tgs[7].isOn)
            {
                if (res != "") res += ";";
                res += "STATS";
            }
            if (tgs[8].isOn)
            {
                if (res != "") res += ";";
                res += "STATS2";
            }
        }

        // Toggles 9 to 13 are written whether or not ALL was, since ALL does not cover them in
        // refresh.
        if (tgs[9].isOn)
        {
            if (res != "") res += ";";
            res += "ACTOR";
        }
        if (tgs[10].isOn)
        {
            if (res != "") res += ";";
            res += "REGIS";
        }
        if (tgs[11].isOn)
        {
            if (res != "") res += ";";
            res += "AUTHOR";
        }
        if (tgs[12].isOn)
        {
            if (res != "") res += ";";
            res += "DIRECTOR";
        }
        if (tgs[13].isOn)
        {
            if (res != "") res += ";";
            res += "CASHIER";
        }

        return res;
    }
 }
