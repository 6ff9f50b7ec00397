/*
 * Lists the files of one VR class as a paged grid of thumbnail buttons with a type filter. DLFiles
 * holds the class's full list from VRData and FDFiles the filtered subset. LayoutFiles rebuilds
 * the grid from FDFiles for one page, and the page buttons and the filter call back into it. A
 * click passes the class index, the file's index in the unfiltered list and a caption to VRPage,
 * then switches to that view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using JW;
using UnityEngine.UI;

public class VRFiles : MonoBehaviour
{
    public int ClassIndex;
    public String ClassInfo;
    public List<VRData.File> DLFiles;
    List<GameObject> li = new List<GameObject>();

    public GameObject Nav;

    /// <summary>
    /// Replaced on every LayoutFiles call; the page buttons read CurrentPage, StartPage and EndPage
    /// from the last one built.
    /// </summary>
    Pager pg = new Pager(0, 1, 10, 10);

    public Vector3 filePos;
    public float fileXOffset;
    public float fileYOffset;

    public GameObject filePre;
    public GameObject fileParent;

    public GameObject NextFilesBtn;
    public GameObject PreFilesBtn;
    public GameObject CurPage;

    public GameObject DPFilter;

    public GameObject VRPage;

    void Start()
    {
        // Unity runs OnEnable before Start, so on first activation this replaces the list OnEnable
        // built with an equal fresh copy.
        DLFiles = VRData.instance.DLClasses.classes[ClassIndex].files;

        FDFiles = new List<VRData.File>(DLFiles);
    }

    public void OnFilterChanged()
    {
        if (DLFiles.Count > 0)
        {
            FDFiles = new List<VRData.File>();
            if (DPFilter.GetComponent<Dropdown>().value == 0)
            {
                FDFiles = new List<VRData.File>(DLFiles);
            }
            else
            {
                // Option 0 is the extra entry inserted in OnEnable, so option n selects type n -
                // 1; for example option 2 keeps files of type 1.
                FDFiles = DLFiles.Where(file => file.type == DPFilter.GetComponent<Dropdown>().value - 1).ToList();
            }
            LayoutFiles(0);
        }
    }

    private List<VRData.File> FDFiles;

    void LayoutFiles(int page)
    {
        pg = new Pager(FDFiles.Count, page, 8, 10);

        CurPage.GetComponent<Text>().text = pg.CurrentPage.ToString();

        for (int i = 0; i < li.Count; i++)
        {
            // The thumbnail texture is destroyed explicitly, since destroying the GameObject does
            // not free a texture assigned at runtime.
            Destroy(li[i].transform.Find("Thumb").GetComponent<RawImage>().texture);
            Destroy(li[i]);
        }

        li.Clear();

        for (int i = pg.StartIndex; i < pg.EndIndex + 1; i++)
        {
            int j = i - pg.StartIndex;

            Vector3 p;

            // Items 0 to 3 form the first row; from item 4 the column restarts and the row moves
            // by fileYOffset, so item 5 lands at filePos.x + fileXOffset, filePos.y + fileYOffset.
            // EndIndex is inclusive, hence the + 1 in the loop.
            if (j < 4)
            {
                p = new Vector3(filePos.x + j * fileXOffset, filePos.y, filePos.z);
            }
            else
            {
                p = new Vector3(filePos.x + (j - 4) * fileXOffset, filePos.y + fileYOffset, filePos.z);
            }

            GameObject file = Instantiate(filePre, p, Quaternion.identity, fileParent.transform);

            // Copies the loop variable so each listener keeps its own index into FDFiles.
            int id = i;
            file.GetComponent<Button>().onClick.AddListener(() => FileClicked(id));
            file.transform.Find("Thumb").GetComponent<LoadThumbnail>().ImgUrl = FDFiles[i].thumb;
            file.transform.Find("Name").GetComponent<Text>().text = FDFiles[i].title;
            file.transform.Find("Type").GetComponent<Text>().text = VRData.instance.DLClasses.typeNames[FDFiles[i].type];
            file.SetActive(true);

            li.Add(file);
        }

        PreFilesBtn.SetActive(true);
        NextFilesBtn.SetActive(true);

        // Both buttons are shown and then hidden at the ends, so with a single page neither is
        // visible.
        if ( pg.CurrentPage == pg.StartPage )
        {
            PreFilesBtn.SetActive( false );
        }

        if ( pg.CurrentPage == pg.EndPage )
        {
            NextFilesBtn.SetActive(false);
        }
    }

    public void NextFilesClicked()
    {
        if (pg.CurrentPage < pg.EndPage)
        {
            int page = pg.CurrentPage + 1;
            LayoutFiles(page);
        }
    }

    public void PreFilesClicked()
    {
        if ( pg.CurrentPage > pg.StartPage )
        {
            int page = pg.CurrentPage - 1;
            LayoutFiles( page );
        }
    }

    public void FileClicked(int ind)
    {
        VRPage.GetComponent<VRPage>().ClassIndex = ClassIndex;
        // ind indexes FDFiles; IndexOf finds the same object in DLFiles by reference, giving the
        // index VRPage uses with the class's full file list.
        VRPage.GetComponent<VRPage>().FileIndex = DLFiles.IndexOf(FDFiles[ind]);
        VRPage.GetComponent<VRPage>().ModeInfo = ClassInfo + " > " + FDFiles[ind].title + " " + VRData.instance.DLClasses.typeNames[FDFiles[ind].type];

        // For type 3 VRPage shows this thumbnail in place of the preview, so its URL is set here.
        if (FDFiles[ind].type == 3)
        {
            VRPage.GetComponent<VRPage>().VRThumb.GetComponent<LoadThumbnail>().ImgUrl = FDFiles[ind].thumb;
        }

        Nav.GetComponent<Nav>().ViewChanged(gameObject, VRPage);
    }

    public void refreshOnOpen()
    {
        DPFilter.GetComponent<Dropdown>().value = 0;
    }

    void OnEnable()
    {
        DLFiles = VRData.instance.DLClasses.classes[ClassIndex].files;
        FDFiles = new List<VRData.File>(DLFiles);
        
        DPFilter.GetComponent<Dropdown>().ClearOptions();
        List<string> opt = new List<string>(VRData.instance.DLClasses.typeNames);
        opt.Insert(0, "全部");
        DPFilter.GetComponent<Dropdown>().AddOptions(opt);
        DPFilter.GetComponent<Dropdown>().value = 0;
        
        DPFilter.SetActive(true);

        LayoutFiles(1);
    }
    void OnDisable()
    {

    }
}
