using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell of a list: it shows one row of data.
/// </summary>
public interface IListItem
{
    void SetData(Dictionary<string, object> data);
}

/// <summary>
/// A list of cells; a list built in the scene takes the cells under it.
/// </summary>
public class ItemListController : MonoBehaviour
{
    public enum CellType
    {
        ShopObject
    }

    public List<IListItem> Items = new List<IListItem>();

    public virtual void Start()
    {
        if (Items.Count == 0)
        {
            Items.AddRange(GetComponentsInChildren<IListItem>(true));
        }
    }

    public virtual void Update()
    {
    }
}

/// <summary>
/// A list whose cells are made from data: one copy of the cell prefab per row (the one prefab serves
/// every cell type), named after the row's ObjectId when it has one.
/// </summary>
public class DCListController : ItemListController
{
    public GameObject CellPrefab;

    public void SetupListCells(List<object> data, CellType cellType)
    {
        foreach (var item in Items)
        {
            Destroy(((Component)item).gameObject);
        }
        Items.Clear();
        foreach (var row in data ?? new List<object>())
        {
            var cell = Instantiate(CellPrefab);
            cell.transform.SetParent(transform, false);
            var values = row as Dictionary<string, object>;
            if (values != null && values.ContainsKey("ObjectId"))
            {
                cell.name = values["ObjectId"].ToString();
            }
            var listItem = cell.GetComponent<IListItem>();
            if (listItem != null)
            {
                listItem.SetData(values);
                Items.Add(listItem);
            }
        }
    }
}
