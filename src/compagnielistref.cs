using UnityEngine;
using TMPro;


/// <summary>
/// List row that forwards delete, copy and edit actions for its company to mc using pos.
/// </summary>
public class compagnielistref : MonoBehaviour {
    public TMP_Text name;
    public TMP_Text responsable;
    public TMP_Text infos;
    /// <summary>
    /// Row index passed back to mc; must be updated when rows are removed or reordered, or actions
    /// hit the wrong company.
    /// </summary>
    public int pos;
    public maincompagnies mc;
    public void ondelete() {
        mc.delete(pos);
    }
    public void onclone() {
        
        
        mc.clone(pos);
    }
    public void onedit() {
        mc.edit(pos);
    }

    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
