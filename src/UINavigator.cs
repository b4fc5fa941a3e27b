/*
 * Keeps a grid cursor over selection elements laid out as columns of rows, and each column may
 * hold a different number of rows. Two WrapCounters hold the column and the row. The row counter
 * is rebuilt whenever the column steps, so its size matches the new column. Callers move the
 * cursor and pass Selected on to the current element.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIColumn {
    [SerializeField]
    public List<UISelectionBase> rows;
}

public class UINavigator : MonoBehaviour {

    public List<UIColumn> columns;
    WrapCounter column;
    WrapCounter row;

    UISelectionBase currentElement {
        get {
            // WrapCounter values are used directly as list indexes.
            return columns[column].rows[row];
        }
    }

    private void Awake() {
        column = new WrapCounter(columns.Count);
        // Needs at least one column; the row counter is sized to the column the column counter
        // starts on.
        row = new WrapCounter(columns[column].rows.Count);
    }

    public UISelectionBase getCurrentElement() {
        return currentElement;
    }

    public void Selected() {
        currentElement.Selected();
    }

    public bool ElementIsFocused() {
        return currentElement.IsFocused();
    }

    public WrapCounter.ChangeResult IncrRow() {
        return row.Incr(false);

    }
    public WrapCounter.ChangeResult DecrRow() {
        return row.Decr(false);

    }
    public WrapCounter.ChangeResult IncrCol() {
        WrapCounter.ChangeResult result = column.Incr(false);
        // Keeps the row when it exists, else takes the last row: moving from row 4 into a 3-row
        // column lands on row 2.
        int keptRow = Mathf.Min(row.value, columns[column].rows.Count - 1);
        row = new WrapCounter(columns[column].rows.Count, keptRow);


        return result;
    }
    public WrapCounter.ChangeResult DecrCol() {
        WrapCounter.ChangeResult result = column.Decr(false);
        int keptRow = Mathf.Min(row.value, columns[column].rows.Count - 1);
        row = new WrapCounter(columns[column].rows.Count, keptRow);
        return result;
    }

    public int Column {
        get => column.value;
        // Only clamps the column; the row counter keeps its old size.
        set => column.value = Mathf.Clamp(value, 0, column.count - 1);
    }
    public int Row {
        get => row.value;
        set => row.value = Mathf.Clamp(value, 0, row.count - 1);
    }

    public void ResizeCountersToFitElements() {
        column = new WrapCounter(columns.Count);
        row = new WrapCounter(columns[column].rows.Count);
    }
}
