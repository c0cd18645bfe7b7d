/*
 * Serializable shapes for a JSON case list: one wrapper holds a list of caseList records. Each
 * record describes one image series by file name, count, size, type, start index and slice
 * spacing.
 */
using System.Collections.Generic;

//此為驗證所需
[System.Serializable]
public class jsonDataClass {
    //---foreach起來的json
    public List<caseList> cases;
}

/// <summary>
/// Public fields of a System.Serializable class can be filled by Unity's serializer.
/// </summary>
[System.Serializable]
public class caseList {
    public int id;
    public string patientId;       // 病  患  編  號
    public string title;           //"12/28/2017~",
    public int numberOfFile;       // 60, //   檔  案  數
    public string path;
    public string fileName;        //"A7A36864_000030.jpg",
    public int imageHeight;        //512,
    public int imageWidth;         //512,
    public string fileType;        //"jpg",
    public int startIndex;         //1,
    public float spaceBetweenSlices;   //2.000000,
    public float sliceThickness;   //2.000000,
    public float pixelSpacing;     //0.800781,
    public string enterDate;       //"2017-12-28",
    public string deleteDate;      //null,
    public string status;          //"N",
    public string ownerId;
}
