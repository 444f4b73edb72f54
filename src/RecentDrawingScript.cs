/*
 * Keeps a newest-first list of recently opened drawings (name and file path), shows one prefab
 * entry per drawing under LogParent, and stores the list as JSON in the app's persistent data
 * folder. Awake sets the save path before Start loads the file and builds the entries.
 * AddRecentDrawing puts new drawings at the front, and UpdateList moves an existing one to the
 * front. Both save the whole list afterwards, and UI entries are found by their GameObject name,
 * which is the drawing name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using TMPro;

public class RecentDrawingScript : MonoBehaviour
{
    public GameObject RDFieldPrefab;
    public Transform LogParent;
    private string saveFilePath;

    /// <summary>
    /// When an add reaches this count, only the last entry is evicted, so one add removes at most
    /// one drawing.
    /// </summary>
    private int RecentDrawingLimit = 10;

    [System.Serializable]
    public class RecentDrawing
    {
        public string DrawingName;
        public string Filepath;
    }

    /// <summary>
    /// JsonUtility serializes objects, not bare lists, so the list is wrapped in this class to be
    /// saved and loaded.
    /// </summary>
    [System.Serializable]
    private class RecentDrawingList
    {
        public List<RecentDrawing> Drawings;
    }

    public List<RecentDrawing> RecentDrawings;

    void Awake()
    {
        saveFilePath = Path.Combine(Application.persistentDataPath, "recentDrawings.json");
    }

    void Start()
    {
        LoadRecentDrawings();
    }

    public void UpdateList(string filepath)
    {
        int listIndex = -1;

        // Matches on file path only, so the drawing name plays no part in finding the entry.
        for (int i = 0; i < RecentDrawings.Count; i++) {
            if (RecentDrawings[i].Filepath == filepath) {
                listIndex = i;
                break;
            }
        }
        
        // A path that is not in the list changes nothing and triggers no save.
        if (listIndex != -1) {
            RecentDrawing drawingToMove = RecentDrawings[listIndex];
            RecentDrawings.RemoveAt(listIndex);

            RecentDrawings.Insert(0, drawingToMove);

            Transform child = LogParent.Find(drawingToMove.DrawingName);
            if (child != null) {
                child.SetAsFirstSibling();
            }

            SaveRecentDrawings();
        }
    }

    public void AddRecentDrawing(string name, string filepath)
    {
        // A drawing counts as a duplicate only if both its name and path match, so the same path
        // under a new name is added again; an exact duplicate is not moved to the front.
        if (RecentDrawings.FindIndex(draw => draw.DrawingName == name && draw.Filepath == filepath) != -1) {
            return;
        }

        RecentDrawing newDrawing = new RecentDrawing
        {
            DrawingName = name,
            Filepath = filepath
        };

        
        // Example: with 10 entries, the one at index 9 and its UI entry are removed, and the new
        // drawing is inserted at 0, leaving 10.
        if (RecentDrawings.Count >= RecentDrawingLimit) {
            RecentDrawing lastDrawing = RecentDrawings[RecentDrawings.Count-1];
            RecentDrawings.RemoveAt(RecentDrawings.Count-1);
            
            Transform child = LogParent.Find(lastDrawing.DrawingName);
            if (child != null) {
                Destroy(child.gameObject);
            }
        }

        RecentDrawings.Insert(0, newDrawing);
        SaveRecentDrawings();

        GameObject newItem = Instantiate(RDFieldPrefab, Vector2.zero, Quaternion.identity, LogParent.transform);
        newItem.name = name;
        newItem.GetComponentInChildren<TextMeshProUGUI>().text = name;
        newItem.GetComponent<RDFieldBttn>().filePath = filepath;

        // Instantiate appends the entry as the last child, so it is moved to the top to match list
        // position 0.
        newItem.transform.SetAsFirstSibling();
    }

    private void SaveRecentDrawings()
    {
        RecentDrawingList list = new RecentDrawingList
        {
            Drawings = RecentDrawings
        };
        
        string json = JsonUtility.ToJson(list);
        // The whole file is rewritten on each save.
        File.WriteAllText(saveFilePath, json);
    }

    private void LoadRecentDrawings()
    {
        if (File.Exists(saveFilePath))
        {
            string json = File.ReadAllText(saveFilePath);
            RecentDrawingList list = JsonUtility.FromJson<RecentDrawingList>(json);
            RecentDrawings = list.Drawings;

            // Entries are appended in saved order, so the UI order matches the list with the
            // newest first.
            foreach (RecentDrawing recentDraw in RecentDrawings) {
                GameObject newItem = Instantiate(RDFieldPrefab, Vector2.zero, Quaternion.identity, LogParent.transform);
                newItem.name = recentDraw.DrawingName;
                newItem.GetComponentInChildren<TextMeshProUGUI>().text = recentDraw.DrawingName;
                newItem.GetComponent<RDFieldBttn>().filePath = recentDraw.Filepath;
            }
        }
    }

    private void ClearRecentDrawings()
    {
        RecentDrawings.Clear();
        // The empty list is saved and the file is then deleted, so the next load finds no file and
        // builds no entries.
        SaveRecentDrawings();
        if (File.Exists(saveFilePath))
        {
            File.Delete(saveFilePath);
        }
    }
}
