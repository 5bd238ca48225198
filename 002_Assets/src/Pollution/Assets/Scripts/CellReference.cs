using UnityEngine;

/// <summary>
/// Defines a single instance of a Cell.
/// Index parameter is the overall count
/// Name parameter is the cell name
/// Group parameter is the parent component 
/// SubGroup parameter is the child component
/// </summary>
public class CellReference{
	
  //declare all public fields and properties
  public int Index;
  public string Name = string.Empty;
  public string Group = string.Empty;
  public string SubGroup = string.Empty;


  //a constructor defined by our 4 parameters
  public CellReference(int aIndex, string aName, string aGroup, string aSubGroup){
    // Values are stored as given, so a null argument replaces the empty-string default of that
    // field.
    Index = aIndex;
    Name = aName;
    Group = aGroup;
    SubGroup = aSubGroup;

  }

	
}
