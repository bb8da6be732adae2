/*
 * Holds the controls of one team row and forwards its UI events to the owning teamlist, passing
 * pos, the row's index in the team string, and userpos.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net.Http;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class teamref : MonoBehaviour
{
    public int pos;
    public int userpos;
    public Dropdown ddpeople;
    public List<int> peopleids;
    public Dropdown ddmode;
    public InputField ifvalue;
    public Dropdown ddfunction;
    public Toggle tgok;
    public teamlist tlist;

    public void ondelete()
    {
        tlist.delete(pos);
    }

    public void refresh()
    {
        // Modes 3 and 4 take no value: the field is forced to 0 and locked, and the change is then
        // reported so that saves picks up the 0.
        if (ddmode.value == 3 || ddmode.value == 4)
        {
            ifvalue.text = "0";
            ifvalue.interactable = false;
        }
        else
        {
            ifvalue.interactable = true;
        }
        tlist.onchange(this, pos, userpos);
    }

    public void onuserselect()
    {
        tlist.onuserselect(this, pos, userpos);
    }

    public void onchange()
    {
        tlist.onchange(this, pos, userpos);
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
