/// <summary>
/// Handler that receives one EquipmentArchetype and returns nothing.
/// </summary>
public delegate void SelectionCallback(EquipmentArchetype selected);
