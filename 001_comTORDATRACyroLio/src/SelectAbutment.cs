/*
 * Loads abutment kit rows from a tab-separated file next to the executing assembly and lets the
 * user narrow them to one kit through a chain of combo boxes: system, then diameter, then
 * material, then colour. Each change clears the boxes to its right and refills the next one by
 * querying the in-memory list. OK is enabled only once the chain reaches a complete choice. A
 * second constructor skips the dialog, looks a kit up by ID and material, and returns a two-letter
 * type code. A caller can set MaterialSelected and newKit before the form loads to restrict or
 * preselect the choices, and reads the result back through newKit.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using System.Diagnostics;

namespace com.TORDATRA.CyroLio
{
  /// <summary>
  /// load a abutment kit from file and show it
  /// user can edit only the type of kit
  /// the name of the file = TORDATRAAbutmentKit.csv
  /// </summary>

  public class SelectAbutment : Form
  {
    /// <summary>
    /// An empty string means no material was preset, and every handler tests for exactly "" to
    /// decide whether the material box is fixed or free.
    /// </summary>
    private string strSelectedMaterial = "";
    private string strSelectedColor = "";
    /// <summary>
    /// Two-letter code that picks which kit type is listed: "AD" lists Duo kits, "AF" lists Full
    /// kits, and any other value lists CADBar kits.
    /// </summary>
    private string strType;
    /// <summary>
    /// One Defines.TORDATRAAbutmentKit per file line that passed parsing, filled once by
    /// ReadTORDATRAAbutmentKit and then only queried.
    /// </summary>
    private ArrayList TORDATRAAbutmentKits = new ArrayList();
    /// <summary>
    /// Filled field by field by the constructor and the selection handlers. The last kit written
    /// wins.
    /// </summary>
    private Defines.SelectedTORDATRAAbutmentKit selectedKit;
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private ComboBox comboBoxSystem;
    private ComboBox comboBoxDurchmesser;
    private ComboBox comboBoxMaterial;
    private Label labelMaterial;
    private Label labelDurchmesser;
    private Label labelSystem;
    private LinkLabel linkLabel;
    private ComboBox comboBoxFarbe;
    private Label labelFarbe;

    /// <summary>
    /// Setting this before the dialog loads preselects a kit, but only if its type matches the
    /// dialog's type code.
    /// </summary>
    public Defines.SelectedTORDATRAAbutmentKit newKit
    {
      get { return selectedKit; }
      set { selectedKit = value; }
    }

    public string MaterialSelected
    {
      get { return strSelectedMaterial; }
      set { strSelectedMaterial = value; }
    }

    public string ColorSelected
    {
      get { return strSelectedColor; }
      set { strSelectedColor = value; }
    }

    /// <summary>
    /// Constructor without opening the dialog
    /// </summary>
    public SelectAbutment( string strKitID, string strMaterialID, string strToothnumber, out string strType )
    {
      // InitializeComponent is never called here, so the controls stay unset and this instance
      // serves only as a lookup.
      ReadTORDATRAAbutmentKit();
      strType = "";

      foreach (Defines.TORDATRAAbutmentKit Kit in TORDATRAAbutmentKits)
      {
        // Matching is by substring, so a kit matches when its ID occurs anywhere in strKitID. For
        // example, a file ID "K7" matches the argument "K7-B". Parsing guarantees that both
        // compared fields are non-empty.
        if (strKitID.Contains( Kit.AbutmentKitID ) && strMaterialID.Contains( Kit.MaterialID ))
        {
          selectedKit.AbutmentKitID = Kit.AbutmentKitID;
          selectedKit.aType = Kit.aType;
          selectedKit.Durchmesser = Kit.Durchmesser;
          selectedKit.MaterialID = Kit.MaterialID;
          selectedKit.Position = strToothnumber;
          selectedKit.SystemName = Kit.SystemName;
          selectedKit.VersorgungstypAX = Kit.VersorgungstypAX;
          // An aType other than these three leaves strType as "", while selectedKit is still
          // filled.
          if (Kit.aType == "Full")
          {
            strType = "AF";
          }
          if (Kit.aType == "Duo")
          {
            strType = "AD";
          }
          if (Kit.aType == "CADBar")
          {
            strType = "SB";
          }
          // Only the first matching row in file order is used.
          break;
        }
      }
    }

    /// <summary>
    /// Constructor with dialog
    /// </summary>
    public SelectAbutment( bool bShowLink, string Type )
    {
      // Type must have at least two characters. Only the first two are kept, so "AD..." and "AD"
      // behave the same.
      strType = Type.Substring( 0, 2 );
      ReadTORDATRAAbutmentKit();

      // Resources are applied after InitializeComponent because the controls must exist first.
      // They replace the placeholder texts the designer sets.
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SelectAbutment ) );

      InitializeComponent();
      resources.ApplyResources( linkLabel, "linkLabel" );
      if( !bShowLink )
      {
        linkLabel.Visible = false;
      }

      resources.ApplyResources( labelSystem, "labelSystem" );
      resources.ApplyResources( labelDurchmesser, "labelDurchmesser" );
      resources.ApplyResources( labelMaterial, "labelMaterial" );
      resources.ApplyResources( this.labelFarbe, "labelFarbe" );
      resources.ApplyResources( this.btnCancel, "btnCancel" );

      // OK stays off until a handler reaches a complete kit, or until Load restores a matching
      // preselected kit.
      btnOK.Enabled = false;

      comboBoxSystem.Items.Clear();
      // Fills only the first box. Diameters, materials and colours are filled later by the
      // handlers as each choice is made.
      if (strType == "AD")
      {
        var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                               where Kit.aType == "Duo"
                               orderby Kit.SystemName
                               select Kit.SystemName).Distinct();

        foreach( var Name in qDistinctSystem )
        {
          comboBoxSystem.Items.Add( Name );
        }
      }
      else if (strType == "AF")
      {
        var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                               where Kit.aType == "Full"
                               orderby Kit.SystemName
                               select Kit.SystemName).Distinct();

        foreach (var Name in qDistinctSystem)
        {
          comboBoxSystem.Items.Add( Name );
        }
      }
      else
      {
        var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                               where Kit.aType == "CADBar"
                               orderby Kit.SystemName
                               select Kit.SystemName).Distinct();

        foreach( var Name in qDistinctSystem )
        {
          comboBoxSystem.Items.Add( Name );
        }
      }
    }

    #region eventHandler

    private void SelectAbutmentLoad( object sender, EventArgs e )
    {
      // With a preset material, the system list is rebuilt with only the systems that offer that
      // material. The material and colour boxes then hold just the preset values.
      if (MaterialSelected != "")
      {
        if (strType == "AD")
        {
          var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.aType == "Duo" && Kit.MaterialID == MaterialSelected
                                 orderby Kit.SystemName
                                 select Kit.SystemName).Distinct();

          comboBoxSystem.Items.Clear();
          foreach (var Name in qDistinctSystem)
          {
            comboBoxSystem.Items.Add( Name );
          }
        }
        else if (strType == "AF")
        {
          var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.aType == "Full" && Kit.MaterialID == MaterialSelected
                                 orderby Kit.SystemName
                                 select Kit.SystemName).Distinct();

          comboBoxSystem.Items.Clear();
          foreach (var Name in qDistinctSystem)
          {
            comboBoxSystem.Items.Add( Name );
          }
        }
        else
        {
          var qDistinctSystem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.aType == "CADBar" && Kit.MaterialID == MaterialSelected
                                 orderby Kit.SystemName
                                 select Kit.SystemName).Distinct();

          comboBoxSystem.Items.Clear();
          foreach( var Name in qDistinctSystem )
          {
            comboBoxSystem.Items.Add( Name );
          }
        }
        comboBoxMaterial.Text = MaterialSelected;
        comboBoxMaterial.Items.Add( MaterialSelected );
        comboBoxFarbe.Text = ColorSelected;
        comboBoxFarbe.Items.Add( ColorSelected );
      }

      // The fields are checked for null before empty because they may never have been assigned
      // when newKit was not set by the caller.
      if (newKit.SystemName != null && newKit.Durchmesser != null && newKit.MaterialID != null)
      {
        if (newKit.SystemName != "" && newKit.Durchmesser != "" && newKit.MaterialID != "")
        {
          // A preselected kit of the wrong type for this dialog is ignored, which leaves the boxes
          // empty and OK disabled.
          if ((newKit.aType == "Duo" && strType == "AD") || (newKit.aType == "Full" && strType == "AF") || (newKit.aType == "CADBar" && strType == "SB"))
          {
            comboBoxSystem.Text = newKit.SystemName;
            comboBoxDurchmesser.Text = newKit.Durchmesser;
            comboBoxMaterial.Text = newKit.MaterialID;
            comboBoxFarbe.Text = newKit.Farbe;
            btnOK.Enabled = true;
          }
        }
      }
    }

    private void btnOK_Click( object sender, EventArgs e )
    {
      // Returns without closing when no complete kit has been chosen yet.
      if (!btnOK.Enabled)
      {
        return;
      }
      Close();
    }

    private void btnCancel_Click( object sender, EventArgs e )
    {
      Close();
    }

    private void comboBoxSystem_SelectedIndexChanged( object sender, EventArgs e )
    {
      // A new system invalidates everything to its right, so the diameter is always reset.
      // Material and colour are reset only when they were not preset.
      btnOK.Enabled = false;
      comboBoxDurchmesser.Text = "";
      comboBoxDurchmesser.Items.Clear();
      if( MaterialSelected == "" )
      {
        comboBoxMaterial.Text = "";
        comboBoxMaterial.Items.Clear();
      }
      if( ColorSelected == "" )
      {
        comboBoxFarbe.Text = "";
        comboBoxFarbe.Items.Clear();
      }
      // Diameters are sorted as strings, so "10" comes before "4.5".
      if (MaterialSelected != "")
      {
        var qDistinctDiameterMaterial = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                         where Kit.SystemName == comboBoxSystem.SelectedItem.ToString() && Kit.MaterialID == MaterialSelected
                                         orderby Kit.Durchmesser
                                         select Kit.Durchmesser).Distinct();
        foreach (var Name in qDistinctDiameterMaterial)
        {
          comboBoxDurchmesser.Items.Add( Name );
        }
      }
      else
      {
        var qDistinctDiameter = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.SystemName == comboBoxSystem.SelectedItem.ToString()
                                 orderby Kit.Durchmesser
                                 select Kit.Durchmesser).Distinct();
        foreach (var Name in qDistinctDiameter)
        {
          comboBoxDurchmesser.Items.Add( Name );
        }
      }
    }

    private void comboBoxDurchmesser_SelectedIndexChanged( object sender, EventArgs e )
    {
      // Material and colour are cleared here even when preset, and the preset material is re-added
      // below.
      btnOK.Enabled = false;
      comboBoxMaterial.Text = "";
      comboBoxMaterial.Items.Clear();
      comboBoxFarbe.Text = "";
      comboBoxFarbe.Items.Clear();
      // Clearing the list on a change of system raises this with no diameter selected.
      if (comboBoxDurchmesser.SelectedItem == null)
        return;

      // With a preset material, the material box gets that single entry. Setting its index to 0
      // from the cleared state of -1 fires comboBoxMaterial_SelectedIndexChanged synchronously,
      // and that handler fills the colours and selectedKit before the loop below runs.
      if (MaterialSelected != "")
      {
        var qDistinctMaterial = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.SystemName == comboBoxSystem.SelectedItem.ToString() && Kit.Durchmesser == comboBoxDurchmesser.SelectedItem.ToString() && Kit.MaterialID == MaterialSelected
                                 select Kit).Distinct();
        comboBoxMaterial.Text = MaterialSelected;
        comboBoxMaterial.Items.Add( MaterialSelected );
        comboBoxMaterial.SelectedIndex = 0;
        foreach (Defines.TORDATRAAbutmentKit Kit in qDistinctMaterial)
        {
          selectedKit.AbutmentKitID = Kit.AbutmentKitID;
          selectedKit.aType = Kit.aType;
          selectedKit.Durchmesser = Kit.Durchmesser;
          selectedKit.MaterialID = Kit.MaterialID;
          // The position is taken from the form's caption text.
          selectedKit.Position = this.Text;
          selectedKit.SystemName = Kit.SystemName;
          selectedKit.VersorgungstypAX = Kit.VersorgungstypAX;
        }

        // A preset material with colours still needs a colour before OK.
        btnOK.Enabled = !Defines.IsMaterialWithColor( MaterialSelected );
      }
      else
      {
        // Without a preset, the material box lists every distinct material for the chosen system
        // and diameter. No kit is stored until one of them is picked.
        var qDistinctMaterial = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                                 where Kit.SystemName == comboBoxSystem.SelectedItem.ToString() && Kit.Durchmesser == comboBoxDurchmesser.SelectedItem.ToString()
                                 orderby Kit.MaterialID
                                 select Kit.MaterialID).Distinct();
        foreach( var Name in qDistinctMaterial )
        {
          comboBoxMaterial.Items.Add( Name );
        }
      }
    }

    private void comboBoxMaterial_SelectedIndexChanged( object sender, EventArgs e )
    {
      // The colour box is cleared and re-enabled on every material change, because the previous
      // material may have disabled it.
      comboBoxFarbe.Text = "";
      comboBoxFarbe.Items.Clear();
      comboBoxFarbe.Enabled = true;
      btnOK.Enabled = false;
      // Skips the lookup when the material box was cleared, which also raises this event.
      if (comboBoxMaterial.Text != "")
      {
        var qDistinctItem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                             where Kit.SystemName == comboBoxSystem.SelectedItem.ToString() && Kit.Durchmesser == comboBoxDurchmesser.SelectedItem.ToString() && Kit.MaterialID == comboBoxMaterial.SelectedItem.ToString()
                             select Kit).Distinct();

        foreach (Defines.TORDATRAAbutmentKit Kit in qDistinctItem)
        {
          selectedKit.AbutmentKitID = Kit.AbutmentKitID;
          selectedKit.aType = Kit.aType;
          selectedKit.Durchmesser = Kit.Durchmesser;
          selectedKit.MaterialID = Kit.MaterialID;
          selectedKit.Position = this.Text;
          selectedKit.SystemName = Kit.SystemName;
          selectedKit.VersorgungstypAX = Kit.VersorgungstypAX;
        }

        // Materials with colours get the list from Defines.Colors, minus its first entry. OK then
        // waits for comboBoxFarbe_SelectedIndexChanged.
        if (Defines.IsMaterialWithColor( selectedKit.MaterialID ))
        {
          comboBoxFarbe.Items.AddRange( Defines.Colors( selectedKit.MaterialID ) );
          comboBoxFarbe.Items.RemoveAt( 0 );
        }
        else
        {
          // A material without colours completes the choice at once. The stored colour is blanked
          // and the colour box is locked.
          selectedKit.Farbe = "";
          btnOK.Enabled = true;
          comboBoxFarbe.Enabled = false;
        }
      }
    }

    private void comboBoxFarbe_SelectedIndexChanged( object sender, EventArgs e )
    {
      btnOK.Enabled = false;
      // OK is enabled only for a non-empty colour. The colour text is written into every matching
      // kit, and the last match is the one kept.
      if (comboBoxFarbe.Text != "")
      {
        var qDistinctItem = (from Kit in TORDATRAAbutmentKits.Cast<Defines.TORDATRAAbutmentKit>()
                             where Kit.SystemName == comboBoxSystem.SelectedItem.ToString() && Kit.Durchmesser == comboBoxDurchmesser.SelectedItem.ToString() && Kit.MaterialID == comboBoxMaterial.SelectedItem.ToString()
                             select Kit).Distinct();

        foreach (Defines.TORDATRAAbutmentKit Kit in qDistinctItem)
        {
          selectedKit.AbutmentKitID = Kit.AbutmentKitID;
          selectedKit.aType = Kit.aType;
          selectedKit.Durchmesser = Kit.Durchmesser;
          selectedKit.MaterialID = Kit.MaterialID;
          selectedKit.Farbe = comboBoxFarbe.Text;
          selectedKit.Position = this.Text;
          selectedKit.SystemName = Kit.SystemName;
          selectedKit.VersorgungstypAX = Kit.VersorgungstypAX;
        }
        btnOK.Enabled = true;
      }
    }
    #endregion

    /// <summary>
    /// Get all the BeinoAbutment which exist
    /// They should be in the first folder where the dll are
    /// </summary>
    private void ReadTORDATRAAbutmentKit()
    {
      // The file is read from the folder of the running assembly. If it is missing, the kit list
      // stays empty and every combo box stays empty.
      string FilePath = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) + "\\TORDATRAAbutmentKit.csv";
      if (File.Exists( FilePath ))
      {
        string[] stringLine = File.ReadAllLines( FilePath );

        foreach (string strLine in stringLine)
        {
          string strValue = strLine;
          Defines.TORDATRAAbutmentKit Abutment = new Defines.TORDATRAAbutmentKit();

          // Each line must hold six tab-separated fields in this order: type, system, diameter,
          // material, kit ID, and a final field. For example, "Full\tS\t4.5\tM\tK7\tX" yields one
          // kit. Requiring EndPos > 0 rejects a missing tab and an empty field alike, and the line
          // is then skipped silently.
          int EndPos = strValue.IndexOf( "\t" );
          if (EndPos > 0)
          {
            Abutment.aType = strValue.Substring( 0, EndPos );
            strValue = strValue.Substring( EndPos + 1 );
            EndPos = strValue.IndexOf( "\t" );
            if (EndPos > 0)
            {
              Abutment.SystemName = strValue.Substring( 0, EndPos );
              strValue = strValue.Substring( EndPos + 1 );
              EndPos = strValue.IndexOf( "\t" );
              if (EndPos > 0)
              {
                Abutment.Durchmesser = strValue.Substring( 0, EndPos );
                strValue = strValue.Substring( EndPos + 1 );
                EndPos = strValue.IndexOf( "\t" );
                if (EndPos > 0)
                {
                  Abutment.MaterialID = strValue.Substring( 0, EndPos );
                  strValue = strValue.Substring( EndPos + 1 );
                  EndPos = strValue.IndexOf( "\t" );
                  if (EndPos > 0)
                  {
                    Abutment.AbutmentKitID = strValue.Substring( 0, EndPos );
                    strValue = strValue.Substring( EndPos + 1 );
                    // The last field is the rest of the line, so it may itself contain tabs. It
                    // must be non-empty for the kit to be added.
                    if (strValue.Length > 0)
                    {
                      Abutment.VersorgungstypAX = strValue;
                      TORDATRAAbutmentKits.Add( Abutment ); // all is fine add the kit
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    private void linkLabel_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
    {
      // Hands the address to the shell to be opened.
      Process.Start( @"www.implant-supplier.example/de/service/downloadcenter" );
    }

    /// <summary>
    /// Disposes the designer's component container along with the form.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Designer layout. The fixed 700 by 200 size and the hidden control box leave OK and Cancel as
    /// the only ways to close. AcceptButton and CancelButton map Enter and Escape to them. Each
    /// combo box's SelectedIndexChanged event is wired to the handler above that drives the chain.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnOK = new Button();
      this.btnCancel = new Button();
      this.comboBoxSystem = new ComboBox();
      this.comboBoxDurchmesser = new ComboBox();
      this.comboBoxMaterial = new ComboBox();
      this.labelMaterial = new Label();
      this.labelDurchmesser = new Label();
      this.labelSystem = new Label();
      this.linkLabel = new LinkLabel();
      this.comboBoxFarbe = new ComboBox();
      this.labelFarbe = new Label();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = DialogResult.OK;
      this.btnOK.Location = new Point( 578, 108 );
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new Size( 85, 23 );
      this.btnOK.TabIndex = 0;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new EventHandler( this.btnOK_Click );
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point( 476, 108 );
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size( 85, 23 );
      this.btnCancel.TabIndex = 1;
      this.btnCancel.Text = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new EventHandler( this.btnCancel_Click );
      // 
      // comboBoxSystem
      // 
      this.comboBoxSystem.FormattingEnabled = true;
      this.comboBoxSystem.Location = new Point( 23, 51 );
      this.comboBoxSystem.MaxDropDownItems = 25;
      this.comboBoxSystem.Name = "comboBoxSystem";
      this.comboBoxSystem.Size = new Size( 195, 21 );
      this.comboBoxSystem.TabIndex = 2;
      this.comboBoxSystem.SelectedIndexChanged += new EventHandler( this.comboBoxSystem_SelectedIndexChanged );
      // 
      // comboBoxDurchmesser
      // 
      this.comboBoxDurchmesser.FormattingEnabled = true;
      this.comboBoxDurchmesser.Location = new Point( 237, 51 );
      this.comboBoxDurchmesser.MaxDropDownItems = 20;
      this.comboBoxDurchmesser.Name = "comboBoxDurchmesser";
      this.comboBoxDurchmesser.Size = new Size( 145, 21 );
      this.comboBoxDurchmesser.TabIndex = 3;
      this.comboBoxDurchmesser.SelectedIndexChanged += new EventHandler( this.comboBoxDurchmesser_SelectedIndexChanged );
      // 
      // comboBoxMaterial
      // 
      this.comboBoxMaterial.FormattingEnabled = true;
      this.comboBoxMaterial.Location = new Point( 401, 51 );
      this.comboBoxMaterial.MaxDropDownItems = 25;
      this.comboBoxMaterial.Name = "comboBoxMaterial";
      this.comboBoxMaterial.Size = new Size( 181, 21 );
      this.comboBoxMaterial.TabIndex = 4;
      this.comboBoxMaterial.SelectedIndexChanged += new EventHandler( this.comboBoxMaterial_SelectedIndexChanged );
      // 
      // labelMaterial
      // 
      this.labelMaterial.AutoSize = true;
      this.labelMaterial.Location = new Point( 398, 27 );
      this.labelMaterial.Name = "labelMaterial";
      this.labelMaterial.Size = new Size( 66, 13 );
      this.labelMaterial.TabIndex = 5;
      this.labelMaterial.Text = "labelMaterial";
      // 
      // labelDurchmesser
      // 
      this.labelDurchmesser.AutoSize = true;
      this.labelDurchmesser.Location = new Point( 234, 27 );
      this.labelDurchmesser.Name = "labelDurchmesser";
      this.labelDurchmesser.Size = new Size( 91, 13 );
      this.labelDurchmesser.TabIndex = 6;
      this.labelDurchmesser.Text = "labelDurchmesser";
      // 
      // labelSystem
      // 
      this.labelSystem.AutoSize = true;
      this.labelSystem.Location = new Point( 20, 27 );
      this.labelSystem.Name = "labelSystem";
      this.labelSystem.Size = new Size( 63, 13 );
      this.labelSystem.TabIndex = 7;
      this.labelSystem.Text = "labelSystem";
      // 
      // linkLabel
      // 
      this.linkLabel.AutoSize = true;
      this.linkLabel.Location = new Point( 20, 108 );
      this.linkLabel.MaximumSize = new Size( 250, 40 );
      this.linkLabel.Name = "linkLabel";
      this.linkLabel.Size = new Size( 49, 13 );
      this.linkLabel.TabIndex = 8;
      this.linkLabel.TabStop = true;
      this.linkLabel.Text = "linkLabel";
      this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler( this.linkLabel_LinkClicked );
      // 
      // comboBoxFarbe
      // 
      this.comboBoxFarbe.FormattingEnabled = true;
      this.comboBoxFarbe.Location = new Point( 601, 51 );
      this.comboBoxFarbe.MaxDropDownItems = 25;
      this.comboBoxFarbe.Name = "comboBoxFarbe";
      this.comboBoxFarbe.Size = new Size( 62, 21 );
      this.comboBoxFarbe.TabIndex = 9;
      this.comboBoxFarbe.SelectedIndexChanged += new EventHandler( this.comboBoxFarbe_SelectedIndexChanged );
      // 
      // labelFarbe
      // 
      this.labelFarbe.AutoSize = true;
      this.labelFarbe.Location = new Point( 598, 27 );
      this.labelFarbe.Name = "labelFarbe";
      this.labelFarbe.Size = new Size( 35, 13 );
      this.labelFarbe.TabIndex = 10;
      this.labelFarbe.Text = "label1";
      // 
      // SelectAbutment
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size( 684, 162 );
      this.ControlBox = false;
      this.Controls.Add( this.labelFarbe );
      this.Controls.Add( this.comboBoxFarbe );
      this.Controls.Add( this.linkLabel );
      this.Controls.Add( this.labelSystem );
      this.Controls.Add( this.labelDurchmesser );
      this.Controls.Add( this.labelMaterial );
      this.Controls.Add( this.comboBoxMaterial );
      this.Controls.Add( this.comboBoxDurchmesser );
      this.Controls.Add( this.comboBoxSystem );
      this.Controls.Add( this.btnCancel );
      this.Controls.Add( this.btnOK );
      this.MaximizeBox = false;
      this.MaximumSize = new Size( 700, 200 );
      this.MinimizeBox = false;
      this.MinimumSize = new Size( 700, 200 );
      this.Name = "SelectAbutment";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "SelectAbutment";
      this.Load += new EventHandler( this.SelectAbutmentLoad );
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    #endregion
  }
}
