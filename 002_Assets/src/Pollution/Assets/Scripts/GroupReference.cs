using UnityEngine;
/// <summary>
/// Responsible for storing a Group instance
/// </summary>
public class GroupReference {
	
  //declare all public fields and properties
  public string Name = string.Empty;

  //a constructor defined by our namestring
  public GroupReference(string aName){
    // A null name overwrites the empty-string default, since nothing checks the argument.
    Name = aName;
  }
}
