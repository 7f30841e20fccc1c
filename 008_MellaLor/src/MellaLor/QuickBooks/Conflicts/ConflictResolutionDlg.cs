/*
 * Shows one sync conflict at a time for a QuickBooks customer or job: a duplicate name, a field
 * over its length limit, or a field with an invalid character. It then records what the user
 * chose. The caller builds the form once, which snapshots the designer layout, and calls an
 * InitConflict overload for each item. That overload stores the shared WorkflowContext, runs
 * CommonInit to restore the layout and unhook the old handlers, hooks the customer or job variants
 * of the save, text and radio handlers, and fills one of several panels that overlap in the same
 * area. The buttons set ReturnValue and DialogResult. The caller then reads ReturnValue,
 * CreateAsNew, CustomerId and the metadata properties, or calls CreateQBCustomer. When the form is
 * not modal, closing it with any result other than Cancel only hides it, so the same instance
 * serves the next conflict.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Extensions;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Workflow;
using QBFC13Lib;

namespace MellaLor.QuickBooks.Conflicts {
    /// <summary>
    /// One instance is reused across a queue of conflicts, so every per-conflict change to layout,
    /// text and event wiring must be undone by CommonInit or by the save handlers before the next
    /// InitConflict.
    /// </summary>
    public class ConflictResolutionDlg: Form {
        /// <summary>
        /// Limit on the new matter display name, used to count the characters left. It matches the
        /// MaxLength of 41 that the designer sets on textBoxDisplayNameInput, so a 30-character
        /// name shows "11 Characters remaining".
        /// </summary>
        private static int DISPLAY_NAME_LIMIT = 41;
        /// <summary>
        /// Snapshot of one control's designer layout. It exists because the radio and vendor
        /// handlers grow panelContact and the form Height in steps, and those steps must be undone
        /// between conflicts.
        /// </summary>
        internal struct DefaultControl {
            internal bool Visible;
            internal bool AutoSize;
            internal int Height;
        }

        private IContainer components;
        private Label labelResolveItems;
        private Label labelRemainingCount;
        private RedPanel panelConflictDescription;
        private Label labelConflictDescription;
        private Panel panelFooter;
        private LinkLabel linkLabelCancel;
        private Button buttonSkip;
        private Button buttonNext;
        private Button buttonSaveCont;
        private Label labelFooterLine;
        private Panel panelContact;
        private Panel panelNewContactInfo;
        private Panel panelNewCompanyInfo;
        private Label labelRequiredFields;
        private Label labelAsterick;
        private Label labelMustBeUnique;
        private Label labelCompanyMustBeUnique;
        private Panel panelContactRadioBtns;
        private CheckBox checkBoxDoForAll;
        private RadioButton radioSaveAsNew;
        private RadioButton radioButtonMergeContacts;
        private Panel panel2;
        private Label labelQBEmail;
        private Label labelQBCity;
        private Label labelQBStreet;
        private Label labelQBName;
        private Panel panelFCContact;
        private Label labelFCEmail;
        private Label labelFCCity;
        private Label labelFCStreet;
        private Label labelFCName;
        private Label labelFCInvalidEmail;
        private Label labelFCInvalidCity;
        private Label labelFCInvalidStreet;
        private Label labelFCInvalidName;
        private Label labelQBContactLine;
        private Label labelFCContactLine;
        private Label labelQBContact;
        private Label labelFCContact;
        private Label labelLastNameAsterick;
        private TextBox textBoxLastName;
        private Label labelLastName;
        private Label labelFirstNameAsterick;
        private TextBox textBoxMiddleName;
        private Label labelMiddleName;
        private TextBox textBoxFirstName;
        private TextBox textBoxCompanyName;
        private Label labelFirstName;
        private ComboBox comboBoxPrefix;
        private Label labelPrefix;
        private Label labelCompanyName;
        private PictureBox pictureBox1;
        private Panel panelContactLimit;
        private Label labelWillNotChange;
        private Label labelDisplayFC;
        private Label labelLimitLine;
        private Label label11;
        private TextBox textBoxLongField;
        private Label label12;
        private Label labelDisplayInQB;
        private Label labelCharsRemaining;
        private Panel panelContactInvalidChar;
        private TextBox textBoxQBFieldInvalid;
        private Label labelQBFieldInvalid;
        private Label labelDisplayQBInvalid;
        private Label labelContactInvalidLine2;
        private Label labelFCInvalidNoChange;
        private Label labelDisplayFCInvalid;
        private Panel panel4;
        private Label label21;
        private TextBox textBox5;
        private Label label22;
        private Label label23;
        private TextBox textBox6;
        private Label label24;
        private TextBox textBox7;
        private Label label25;
        private ComboBox comboBox4;
        private Label label26;
        private Label label27;
        private Label label28;
        private Label label29;
        private Label labelContactInvalidLine;
        private Panel panelJobCharInvalidChar;
        private Label labelFCJob;
        private TextBox textBoxJobMattername;
        private Label labelJobMatterName;
        private Label labelJobDisplayQB;
        private Label labelJobLine2;
        private Label labelJobNoChange;
        private Label labelJobDisplayFC;
        private Label labelJobLine1;
        private Label labelFCJobCustomer;
        private Label labelJobCharsRemaining;
        private Panel panelDisplayNameInput;
        private TextBox textBoxDisplayNameInput;
        private Label labelDisplayNameInput;
        private Label labelDisplayNameCharsRemaining;
        private Panel panelDisplayNameInputContainer;
        private Label labelDisplayNameContainer;
        private Label labelLimitLastName;
        private Label labelLimitMiddleName;
        private Label labelLimitEmail;
        private Label labelLimitCity;
        private Label labelLimitStreet;
        private Label labelLimitFirstName;
        /// <summary>
        /// Keyed by control Name, and by the form's own Name for the form entry. Dictionary.Add
        /// throws on a duplicate key, so SetControlDefaults may run only once, as the constructor
        /// does.
        /// </summary>
        private Dictionary<string, DefaultControl> DefaultControls;

        /// <summary>
        /// Output for the caller. The customer save handler fills it when a long or invalid field
        /// is edited, and CreateQBCustomer replaces it with a new object built from the new-contact
        /// inputs.
        /// </summary>
        public ClientExternalMetadata ClientMetadata { get; set; }
        /// <summary>
        /// Output for the caller. The job save handler assigns it from Job.Context.JobMetadata and
        /// then writes the edited value into ShortName through it.
        /// </summary>
        public JobExternalMetadata JobMetadata { get; set; }
        /// <summary>
        /// Static, so every instance of this dialog shares it. Each InitConflict call overwrites
        /// it, and ResetControlDefaults, the save handlers, Cancel and the match setup read it
        /// afterwards.
        /// </summary>
        private static WorkflowContext WorkflowContext { get; set; }

        /// <summary>
        /// Set only by the save handlers for NameIsNotUnique. For customers it is also true when no
        /// QuickBooks customer matched, because the merge choice is not offered then.
        /// </summary>
        public bool CreateAsNew {
            get;
            set;
        }

        /// <summary>
        /// Holds the QuickBookId of the matched QuickBooks customer. Only SetContactNameConflictUi
        /// sets it, and CommonInit does not reset it.
        /// </summary>
        public string CustomerId {
            get;
            set;
        }
        /// <summary>
        /// CommonInit sets Cancel as the default. InitConflict may set SaveAndContinue on its own,
        /// with no user input, when a stored do-for-all choice applies. Save, Next and Skip set the
        /// other values the caller reads.
        /// </summary>
        public ReturnCodes ReturnValue {
            get;
            set;
        }
        /// <summary>
        /// Parsed from the item's ConflictErrorCode with Convert.ToInt32. It picks which panel
        /// InitConflict fills and which branch the save handler takes. Codes other than the three
        /// handled ones leave every content panel hidden.
        /// </summary>
        public ErrorCodes ErrorType {
            get;
            set;
        }

        /// <summary>
        /// Source of the QuickBooks lookups that the match setup uses to find the existing customer
        /// or job.
        /// </summary>
        private QBFacade Facade {
            get;
            set;
        }

        /// <summary>
        /// The customer conflict currently shown. The handlers read its Context, FieldName,
        /// FieldLimit, InvalidChar and LinkStatus.
        /// </summary>
        private Auditable<QBCustomer> Customer {
            get;
            set;
        }

        /// <summary>
        /// The job conflict currently shown. CommonInit never clears it, so a null value marks the
        /// first job conflict this instance has seen.
        /// </summary>
        private Auditable<QBJob> Job
        {
            get;
            set;
        }


        /// <summary>
        /// The QuickBooks customer with the same name, found by SetContactMatchInfo. Null means the
        /// name belongs to a non-customer entity, and in that case the customer save handler forces
        /// CreateAsNew.
        /// </summary>
        private QBCustomer qbContact {
            get;
            set;
        }

        /// <summary>
        /// InitializeComponent must run before SetControlDefaults, because the snapshot has to
        /// capture the designer sizes and visibility. Capturing after any conflict setup would
        /// store sizes that were already grown.
        /// </summary>
        public ConflictResolutionDlg(QBFacade facade) {
            InitializeComponent();
            Facade = facade;
            DefaultControls = new Dictionary<string, DefaultControl>();
            SetControlDefaults();
        }

        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. panelContact, panelContactLimit, panelContactInvalidChar and
        /// panelJobCharInvalidChar sit over the same area, and CommonInit hides all of them so each
        /// conflict shows just one. panelDisplayNameInputContainer gets no parent here; the job
        /// radio handler adds it to panelContact. The Save button and textBoxLongField get their
        /// handlers later, from InitConflict.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(ConflictResolutionDlg));
            labelResolveItems = new Label();
            labelRemainingCount = new Label();
            panelFooter = new Panel();
            labelFooterLine = new Label();
            linkLabelCancel = new LinkLabel();
            buttonSkip = new Button();
            buttonNext = new Button();
            buttonSaveCont = new Button();
            panelContact = new Panel();
            panelNewContactInfo = new Panel();
            labelLastNameAsterick = new Label();
            textBoxLastName = new TextBox();
            labelLastName = new Label();
            labelFirstNameAsterick = new Label();
            textBoxMiddleName = new TextBox();
            labelMiddleName = new Label();
            textBoxFirstName = new TextBox();
            labelFirstName = new Label();
            comboBoxPrefix = new ComboBox();
            labelPrefix = new Label();
            labelRequiredFields = new Label();
            labelAsterick = new Label();
            labelMustBeUnique = new Label();
            panelNewCompanyInfo = new Panel();
            labelCompanyName = new Label();
            textBoxCompanyName = new TextBox();
            labelCompanyMustBeUnique = new Label();
            panelContactRadioBtns = new Panel();
            checkBoxDoForAll = new CheckBox();
            radioSaveAsNew = new RadioButton();
            radioButtonMergeContacts = new RadioButton();
            panel2 = new Panel();
            labelQBEmail = new Label();
            labelQBCity = new Label();
            labelQBStreet = new Label();
            labelQBName = new Label();
            panelFCContact = new Panel();
            labelFCEmail = new Label();
            labelFCCity = new Label();
            labelFCStreet = new Label();
            labelFCName = new Label();
            labelQBContactLine = new Label();
            labelFCContactLine = new Label();
            labelQBContact = new Label();
            labelFCContact = new Label();
            panelDisplayNameInputContainer = new Panel();
            labelDisplayNameContainer = new Label();
            panelDisplayNameInput = new Panel();
            labelDisplayNameCharsRemaining = new Label();
            labelDisplayNameInput = new Label();
            textBoxDisplayNameInput = new TextBox();
            labelFCInvalidName = new Label();
            labelFCInvalidEmail = new Label();
            labelFCInvalidCity = new Label();
            labelFCInvalidStreet = new Label();
            panelContactLimit = new Panel();
            labelLimitLastName = new Label();
            labelLimitMiddleName = new Label();
            labelLimitEmail = new Label();
            labelLimitCity = new Label();
            labelLimitStreet = new Label();
            labelLimitFirstName = new Label();
            labelCharsRemaining = new Label();
            textBoxLongField = new TextBox();
            label12 = new Label();
            labelDisplayInQB = new Label();
            label11 = new Label();
            labelWillNotChange = new Label();
            labelDisplayFC = new Label();
            labelLimitLine = new Label();
            panelContactInvalidChar = new Panel();
            textBoxQBFieldInvalid = new TextBox();
            labelQBFieldInvalid = new Label();
            labelDisplayQBInvalid = new Label();
            labelContactInvalidLine2 = new Label();
            labelFCInvalidNoChange = new Label();
            labelDisplayFCInvalid = new Label();
            panel4 = new Panel();
            label21 = new Label();
            textBox5 = new TextBox();
            label22 = new Label();
            label23 = new Label();
            textBox6 = new TextBox();
            label24 = new Label();
            textBox7 = new TextBox();
            label25 = new Label();
            comboBox4 = new ComboBox();
            label26 = new Label();
            label27 = new Label();
            label28 = new Label();
            label29 = new Label();
            labelContactInvalidLine = new Label();
            panelJobCharInvalidChar = new Panel();
            labelJobCharsRemaining = new Label();
            labelFCJobCustomer = new Label();
            labelFCJob = new Label();
            textBoxJobMattername = new TextBox();
            labelJobMatterName = new Label();
            labelJobDisplayQB = new Label();
            labelJobLine2 = new Label();
            labelJobNoChange = new Label();
            labelJobDisplayFC = new Label();
            labelJobLine1 = new Label();
            panelConflictDescription = new RedPanel();
            pictureBox1 = new PictureBox();
            labelConflictDescription = new Label();
            panelFooter.SuspendLayout();
            panelContact.SuspendLayout();
            panelNewContactInfo.SuspendLayout();
            panelNewCompanyInfo.SuspendLayout();
            panelContactRadioBtns.SuspendLayout();
            panel2.SuspendLayout();
            panelFCContact.SuspendLayout();
            panelDisplayNameInputContainer.SuspendLayout();
            panelDisplayNameInput.SuspendLayout();
            panelContactLimit.SuspendLayout();
            panelContactInvalidChar.SuspendLayout();
            panel4.SuspendLayout();
            panelJobCharInvalidChar.SuspendLayout();
            panelConflictDescription.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();

            // labelResolveItems
            labelResolveItems.AutoSize = true;
            labelResolveItems.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelResolveItems.Location = new Point(13, 13);
            labelResolveItems.Name = "labelResolveItems";
            labelResolveItems.Size = new Size(123, 20);
            labelResolveItems.TabIndex = 0;
            labelResolveItems.Text = "Resolve Items";

            // labelRemainingCount
            labelRemainingCount.AutoSize = true;
            labelRemainingCount.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelRemainingCount.Location = new Point(14, 41);
            labelRemainingCount.Name = "labelRemainingCount";
            labelRemainingCount.Size = new Size(73, 15);
            labelRemainingCount.TabIndex = 1;
            labelRemainingCount.Text = "# remaining";

            // panelFooter
            panelFooter.Controls.Add(labelFooterLine);
            panelFooter.Controls.Add(linkLabelCancel);
            panelFooter.Controls.Add(buttonSkip);
            panelFooter.Controls.Add(buttonNext);
            panelFooter.Controls.Add(buttonSaveCont);
            panelFooter.Location = new Point(3, 300);
            panelFooter.Name = "panelFooter";
            panelFooter.Size = new Size(470, 68);
            panelFooter.TabIndex = 3;

            // labelFooterLine
            labelFooterLine.BorderStyle = BorderStyle.Fixed3D;
            labelFooterLine.Location = new Point(0, 1);
            labelFooterLine.Name = "labelFooterLine";
            labelFooterLine.Size = new Size(503, 2);
            labelFooterLine.TabIndex = 2;

            // linkLabelCancel
            linkLabelCancel.AutoSize = true;
            linkLabelCancel.Location = new Point(319, 29);
            linkLabelCancel.Name = "linkLabelCancel";
            linkLabelCancel.Size = new Size(40, 13);
            linkLabelCancel.TabIndex = 3;
            linkLabelCancel.TabStop = true;
            linkLabelCancel.Text = "Cancel";
            linkLabelCancel.LinkClicked += linkLabelCancel_LinkClicked;

            // buttonSkip
            buttonSkip.Location = new Point(227, 21);
            buttonSkip.Name = "buttonSkip";
            buttonSkip.Size = new Size(75, 28);
            buttonSkip.TabIndex = 2;
            buttonSkip.Text = "Skip";
            buttonSkip.UseVisualStyleBackColor = true;
            buttonSkip.Click += buttonSkip_Click;

            // buttonNext
            buttonNext.Location = new Point(142, 21);
            buttonNext.Name = "buttonNext";
            buttonNext.Size = new Size(70, 28);
            buttonNext.TabIndex = 1;
            buttonNext.Text = "Next";
            buttonNext.UseVisualStyleBackColor = true;
            buttonNext.Click += buttonNext_Click;

            // buttonSaveCont
            buttonSaveCont.Location = new Point(16, 21);
            buttonSaveCont.Name = "buttonSaveCont";
            buttonSaveCont.Size = new Size(109, 28);
            buttonSaveCont.TabIndex = 0;
            buttonSaveCont.Text = "Save && Continue";
            buttonSaveCont.UseVisualStyleBackColor = true;

            // panelContact
            panelContact.Controls.Add(panelNewContactInfo);
            panelContact.Controls.Add(panelNewCompanyInfo);
            panelContact.Controls.Add(panelContactRadioBtns);
            panelContact.Controls.Add(panel2);
            panelContact.Controls.Add(panelFCContact);
            panelContact.Controls.Add(labelQBContactLine);
            panelContact.Controls.Add(labelFCContactLine);
            panelContact.Controls.Add(labelQBContact);
            panelContact.Controls.Add(labelFCContact);
            panelContact.Location = new Point(17, 126);
            panelContact.Name = "panelContact";
            panelContact.Size = new Size(435, 158);
            panelContact.TabIndex = 4;

            // panelNewContactInfo
            panelNewContactInfo.Controls.Add(labelLastNameAsterick);
            panelNewContactInfo.Controls.Add(textBoxLastName);
            panelNewContactInfo.Controls.Add(labelLastName);
            panelNewContactInfo.Controls.Add(labelFirstNameAsterick);
            panelNewContactInfo.Controls.Add(textBoxMiddleName);
            panelNewContactInfo.Controls.Add(labelMiddleName);
            panelNewContactInfo.Controls.Add(textBoxFirstName);
            panelNewContactInfo.Controls.Add(labelFirstName);
            panelNewContactInfo.Controls.Add(comboBoxPrefix);
            panelNewContactInfo.Controls.Add(labelPrefix);
            panelNewContactInfo.Controls.Add(labelRequiredFields);
            panelNewContactInfo.Controls.Add(labelAsterick);
            panelNewContactInfo.Controls.Add(labelMustBeUnique);
            panelNewContactInfo.Location = new Point(0, 156);
            panelNewContactInfo.Name = "panelNewContactInfo";
            panelNewContactInfo.Size = new Size(465, 170);
            panelNewContactInfo.TabIndex = 7;
            panelNewContactInfo.Visible = false;

            // labelLastNameAsterick
            labelLastNameAsterick.AutoSize = true;
            labelLastNameAsterick.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLastNameAsterick.ForeColor = Color.FromArgb(0, 192, 0);
            labelLastNameAsterick.Location = new Point(59, 116);
            labelLastNameAsterick.Margin = new Padding(0);
            labelLastNameAsterick.Name = "labelLastNameAsterick";
            labelLastNameAsterick.Size = new Size(14, 18);
            labelLastNameAsterick.TabIndex = 12;
            labelLastNameAsterick.Text = "*";

            // textBoxLastName
            textBoxLastName.Location = new Point(85, 114);
            textBoxLastName.Name = "textBoxLastName";
            textBoxLastName.Size = new Size(226, 20);
            textBoxLastName.TabIndex = 11;

            // labelLastName
            labelLastName.AutoSize = true;
            labelLastName.Location = new Point(4, 119);
            labelLastName.Name = "labelLastName";
            labelLastName.Size = new Size(58, 13);
            labelLastName.TabIndex = 10;
            labelLastName.Text = "Last Name";

            // labelFirstNameAsterick
            labelFirstNameAsterick.AutoSize = true;
            labelFirstNameAsterick.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFirstNameAsterick.ForeColor = Color.FromArgb(0, 192, 0);
            labelFirstNameAsterick.Location = new Point(59, 68);
            labelFirstNameAsterick.Margin = new Padding(0);
            labelFirstNameAsterick.Name = "labelFirstNameAsterick";
            labelFirstNameAsterick.Size = new Size(14, 18);
            labelFirstNameAsterick.TabIndex = 9;
            labelFirstNameAsterick.Text = "*";

            // textBoxMiddleName
            textBoxMiddleName.Location = new Point(85, 90);
            textBoxMiddleName.Name = "textBoxMiddleName";
            textBoxMiddleName.Size = new Size(226, 20);
            textBoxMiddleName.TabIndex = 8;

            // labelMiddleName
            labelMiddleName.AutoSize = true;
            labelMiddleName.Location = new Point(4, 94);
            labelMiddleName.Name = "labelMiddleName";
            labelMiddleName.Size = new Size(69, 13);
            labelMiddleName.TabIndex = 7;
            labelMiddleName.Text = "Middle Name";

            // textBoxFirstName
            textBoxFirstName.Location = new Point(85, 66);
            textBoxFirstName.Name = "textBoxFirstName";
            textBoxFirstName.Size = new Size(226, 20);
            textBoxFirstName.TabIndex = 6;

            // labelFirstName
            labelFirstName.AutoSize = true;
            labelFirstName.Location = new Point(4, 69);
            labelFirstName.Name = "labelFirstName";
            labelFirstName.Size = new Size(57, 13);
            labelFirstName.TabIndex = 5;
            labelFirstName.Text = "First Name";

            // comboBoxPrefix
            comboBoxPrefix.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPrefix.FormattingEnabled = true;
            comboBoxPrefix.Items.AddRange(new object[] {"Mr.", "Mrs.", "Miss.", "Ms.", "Dr.", "Hon.", "Prof.", "Rev."});
            comboBoxPrefix.Location = new Point(85, 41);
            comboBoxPrefix.Name = "comboBoxPrefix";
            comboBoxPrefix.Size = new Size(226, 21);
            comboBoxPrefix.TabIndex = 4;

            // labelPrefix
            labelPrefix.AutoSize = true;
            labelPrefix.Location = new Point(4, 44);
            labelPrefix.Name = "labelPrefix";
            labelPrefix.Size = new Size(33, 13);
            labelPrefix.TabIndex = 3;
            labelPrefix.Text = "Prefix";

            // labelRequiredFields
            labelRequiredFields.AutoSize = true;
            labelRequiredFields.Location = new Point(17, 23);
            labelRequiredFields.Margin = new Padding(0, 0, 3, 0);
            labelRequiredFields.Name = "labelRequiredFields";
            labelRequiredFields.Size = new Size(251, 13);
            labelRequiredFields.TabIndex = 2;
            labelRequiredFields.Text = "Required fields. All fields are limited to 25 characters";

            // labelAsterick
            labelAsterick.AutoSize = true;
            labelAsterick.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelAsterick.ForeColor = Color.FromArgb(0, 192, 0);
            labelAsterick.Location = new Point(6, 23);
            labelAsterick.Margin = new Padding(3, 0, 0, 0);
            labelAsterick.Name = "labelAsterick";
            labelAsterick.Size = new Size(13, 17);
            labelAsterick.TabIndex = 1;
            labelAsterick.Text = "*";

            // labelMustBeUnique
            labelMustBeUnique.AutoSize = true;
            labelMustBeUnique.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelMustBeUnique.Location = new Point(4, 4);
            labelMustBeUnique.Name = "labelMustBeUnique";
            labelMustBeUnique.Size = new Size(199, 15);
            labelMustBeUnique.TabIndex = 0;
            labelMustBeUnique.Text = "New Contact name must be unique";

            // panelNewCompanyInfo
            panelNewCompanyInfo.Controls.Add(labelCompanyName);
            panelNewCompanyInfo.Controls.Add(textBoxCompanyName);
            panelNewCompanyInfo.Controls.Add(labelCompanyMustBeUnique);
            panelNewCompanyInfo.Location = new Point(0, 156);
            panelNewCompanyInfo.Name = "panelNewCompanyInfo";
            panelNewCompanyInfo.Size = new Size(465, 75);
            panelNewCompanyInfo.TabIndex = 7;
            panelNewCompanyInfo.Visible = false;

            // labelCompanyName
            labelCompanyName.AutoSize = true;
            labelCompanyName.Location = new Point(4, 34);
            labelCompanyName.Name = "labelCompanyName";
            labelCompanyName.Size = new Size(82, 13);
            labelCompanyName.TabIndex = 3;
            labelCompanyName.Text = "Company Name";

            // textBoxCompanyName
            textBoxCompanyName.Location = new Point(105, 34);
            textBoxCompanyName.Name = "textBoxCompanyName";
            textBoxCompanyName.Size = new Size(220, 20);
            textBoxCompanyName.TabIndex = 6;

            // labelCompanyMustBeUnique
            labelCompanyMustBeUnique.AutoSize = true;
            labelCompanyMustBeUnique.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelCompanyMustBeUnique.Location = new Point(4, 4);
            labelCompanyMustBeUnique.Name = "labelCompanyMustBeUnique";
            labelCompanyMustBeUnique.Size = new Size(199, 15);
            labelCompanyMustBeUnique.TabIndex = 0;
            labelCompanyMustBeUnique.Text = "New Contact name must be unique";

            // panelContactRadioBtns
            panelContactRadioBtns.Controls.Add(checkBoxDoForAll);
            panelContactRadioBtns.Controls.Add(radioSaveAsNew);
            panelContactRadioBtns.Controls.Add(radioButtonMergeContacts);
            panelContactRadioBtns.Location = new Point(1, 103);
            panelContactRadioBtns.Name = "panelContactRadioBtns";
            panelContactRadioBtns.Size = new Size(431, 53);
            panelContactRadioBtns.TabIndex = 6;

            // checkBoxDoForAll
            checkBoxDoForAll.AutoSize = true;
            checkBoxDoForAll.Location = new Point(149, 6);
            checkBoxDoForAll.Name = "checkBoxDoForAll";
            checkBoxDoForAll.Size = new Size(177, 17);
            checkBoxDoForAll.TabIndex = 2;
            checkBoxDoForAll.Text = "Do this for all matching contacts";
            checkBoxDoForAll.UseVisualStyleBackColor = true;

            // radioSaveAsNew
            radioSaveAsNew.AutoSize = true;
            radioSaveAsNew.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            radioSaveAsNew.Location = new Point(3, 24);
            radioSaveAsNew.Name = "radioSaveAsNew";
            radioSaveAsNew.Size = new Size(418, 19);
            radioSaveAsNew.TabIndex = 1;
            radioSaveAsNew.TabStop = true;
            radioSaveAsNew.Text = "Edit in Firm Central and save as a new Contact in QuickBooks";
            radioSaveAsNew.UseVisualStyleBackColor = true;

            // radioButtonMergeContacts
            radioButtonMergeContacts.AutoSize = true;
            radioButtonMergeContacts.Checked = true;
            radioButtonMergeContacts.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            radioButtonMergeContacts.Location = new Point(3, 3);
            radioButtonMergeContacts.Name = "radioButtonMergeContacts";
            radioButtonMergeContacts.Size = new Size(125, 19);
            radioButtonMergeContacts.TabIndex = 0;
            radioButtonMergeContacts.TabStop = true;
            radioButtonMergeContacts.Text = "Merge Contacts";
            radioButtonMergeContacts.UseVisualStyleBackColor = true;

            // panel2
            panel2.Controls.Add(labelQBEmail);
            panel2.Controls.Add(labelQBCity);
            panel2.Controls.Add(labelQBStreet);
            panel2.Controls.Add(labelQBName);
            panel2.Location = new Point(235, 29);
            panel2.Name = "panel2";
            panel2.Size = new Size(200, 74);
            panel2.TabIndex = 5;

            // labelQBEmail
            labelQBEmail.AutoSize = true;
            labelQBEmail.Location = new Point(0, 53);
            labelQBEmail.Name = "labelQBEmail";
            labelQBEmail.Size = new Size(47, 13);
            labelQBEmail.TabIndex = 3;
            labelQBEmail.Text = "QBEmail";

            // labelQBCity
            labelQBCity.AutoSize = true;
            labelQBCity.Location = new Point(0, 36);
            labelQBCity.Name = "labelQBCity";
            labelQBCity.Size = new Size(39, 13);
            labelQBCity.TabIndex = 2;
            labelQBCity.Text = "QBCity";

            // labelQBStreet
            labelQBStreet.AutoSize = true;
            labelQBStreet.Location = new Point(0, 19);
            labelQBStreet.Name = "labelQBStreet";
            labelQBStreet.Size = new Size(50, 13);
            labelQBStreet.TabIndex = 1;
            labelQBStreet.Text = "QBStreet";

            // labelQBName
            labelQBName.AutoSize = true;
            labelQBName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelQBName.Location = new Point(0, 0);
            labelQBName.Name = "labelQBName";
            labelQBName.Size = new Size(58, 15);
            labelQBName.TabIndex = 0;
            labelQBName.Text = "QBName";

            // panelFCContact
            panelFCContact.Controls.Add(labelFCEmail);
            panelFCContact.Controls.Add(labelFCCity);
            panelFCContact.Controls.Add(labelFCStreet);
            panelFCContact.Controls.Add(labelFCName);
            panelFCContact.Location = new Point(4, 29);
            panelFCContact.Name = "panelFCContact";
            panelFCContact.Size = new Size(200, 74);
            panelFCContact.TabIndex = 4;

            // labelFCEmail
            labelFCEmail.AutoSize = true;
            labelFCEmail.Location = new Point(0, 53);
            labelFCEmail.Name = "labelFCEmail";
            labelFCEmail.Size = new Size(45, 13);
            labelFCEmail.TabIndex = 3;
            labelFCEmail.Text = "FCEmail";

            // labelFCCity
            labelFCCity.AutoSize = true;
            labelFCCity.Location = new Point(0, 36);
            labelFCCity.Name = "labelFCCity";
            labelFCCity.Size = new Size(37, 13);
            labelFCCity.TabIndex = 2;
            labelFCCity.Text = "FCCity";

            // labelFCStreet
            labelFCStreet.AutoSize = true;
            labelFCStreet.Location = new Point(0, 19);
            labelFCStreet.Name = "labelFCStreet";
            labelFCStreet.Size = new Size(48, 13);
            labelFCStreet.TabIndex = 1;
            labelFCStreet.Text = "FCStreet";

            // labelFCName
            labelFCName.AutoSize = true;
            labelFCName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFCName.Location = new Point(0, 0);
            labelFCName.Name = "labelFCName";
            labelFCName.Size = new Size(56, 15);
            labelFCName.TabIndex = 0;
            labelFCName.Text = "FCName";

            // labelQBContactLine
            labelQBContactLine.BorderStyle = BorderStyle.Fixed3D;
            labelQBContactLine.Location = new Point(235, 23);
            labelQBContactLine.Name = "labelQBContactLine";
            labelQBContactLine.Size = new Size(200, 2);
            labelQBContactLine.TabIndex = 3;

            // labelFCContactLine
            labelFCContactLine.BorderStyle = BorderStyle.Fixed3D;
            labelFCContactLine.Location = new Point(6, 23);
            labelFCContactLine.Name = "labelFCContactLine";
            labelFCContactLine.Size = new Size(200, 2);
            labelFCContactLine.TabIndex = 2;

            // labelQBContact
            labelQBContact.AutoSize = true;
            labelQBContact.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelQBContact.Location = new Point(232, 4);
            labelQBContact.Name = "labelQBContact";
            labelQBContact.Size = new Size(197, 15);
            labelQBContact.TabIndex = 1;
            labelQBContact.Text = "Matching QuickBooks Contact";

            // labelFCContact
            labelFCContact.AutoSize = true;
            labelFCContact.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelFCContact.Location = new Point(4, 4);
            labelFCContact.Name = "labelFCContact";
            labelFCContact.Size = new Size(138, 15);
            labelFCContact.TabIndex = 0;
            labelFCContact.Text = "Firm Central Contact";

            // panelDisplayNameInputContainer
            panelDisplayNameInputContainer.Controls.Add(labelDisplayNameContainer);
            panelDisplayNameInputContainer.Controls.Add(panelDisplayNameInput);
            panelDisplayNameInputContainer.Location = new Point(0, 160);
            panelDisplayNameInputContainer.Name = "panelDisplayNameInputContainer";
            panelDisplayNameInputContainer.Size = new Size(430, 130);
            panelDisplayNameInputContainer.TabIndex = 16;

            // labelDisplayNameContainer
            labelDisplayNameContainer.AutoSize = true;
            labelDisplayNameContainer.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDisplayNameContainer.Location = new Point(0, 0);
            labelDisplayNameContainer.Name = "labelDisplayNameContainer";
            labelDisplayNameContainer.Size = new Size(267, 13);
            labelDisplayNameContainer.TabIndex = 17;
            labelDisplayNameContainer.Text = "New matter name must be unique to the client";

            // panelDisplayNameInput
            panelDisplayNameInput.BackColor = SystemColors.ControlLight;
            panelDisplayNameInput.Controls.Add(labelDisplayNameCharsRemaining);
            panelDisplayNameInput.Controls.Add(labelDisplayNameInput);
            panelDisplayNameInput.Controls.Add(textBoxDisplayNameInput);
            panelDisplayNameInput.Location = new Point(3, 25);
            panelDisplayNameInput.Name = "panelDisplayNameInput";
            panelDisplayNameInput.Size = new Size(410, 88);
            panelDisplayNameInput.TabIndex = 15;

            // labelDisplayNameCharsRemaining
            labelDisplayNameCharsRemaining.AutoSize = true;
            labelDisplayNameCharsRemaining.Location = new Point(255, 60);
            labelDisplayNameCharsRemaining.Name = "labelDisplayNameCharsRemaining";
            labelDisplayNameCharsRemaining.Size = new Size(130, 13);
            labelDisplayNameCharsRemaining.TabIndex = 16;
            labelDisplayNameCharsRemaining.Text = "### Characters remaining";

            // labelDisplayNameInput
            labelDisplayNameInput.AutoSize = true;
            labelDisplayNameInput.Location = new Point(10, 10);
            labelDisplayNameInput.Name = "labelDisplayNameInput";
            labelDisplayNameInput.Size = new Size(68, 13);
            labelDisplayNameInput.TabIndex = 15;
            labelDisplayNameInput.Text = "Matter Name";

            // textBoxDisplayNameInput
            textBoxDisplayNameInput.Location = new Point(85, 10);
            textBoxDisplayNameInput.MaxLength = 41;
            textBoxDisplayNameInput.Multiline = true;
            textBoxDisplayNameInput.Name = "textBoxDisplayNameInput";
            textBoxDisplayNameInput.Size = new Size(311, 45);
            textBoxDisplayNameInput.TabIndex = 15;

            // labelFCInvalidName
            labelFCInvalidName.AutoSize = true;
            labelFCInvalidName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFCInvalidName.Location = new Point(5, 22);
            labelFCInvalidName.Name = "labelFCInvalidName";
            labelFCInvalidName.Size = new Size(56, 15);
            labelFCInvalidName.TabIndex = 0;
            labelFCInvalidName.Text = "FCName";

            // labelFCInvalidEmail
            labelFCInvalidEmail.AutoSize = true;
            labelFCInvalidEmail.Location = new Point(4, 71);
            labelFCInvalidEmail.Name = "labelFCInvalidEmail";
            labelFCInvalidEmail.Size = new Size(45, 13);
            labelFCInvalidEmail.TabIndex = 3;
            labelFCInvalidEmail.Text = "FCEmail";

            // labelFCInvalidCity
            labelFCInvalidCity.AutoSize = true;
            labelFCInvalidCity.Location = new Point(4, 55);
            labelFCInvalidCity.Name = "labelFCInvalidCity";
            labelFCInvalidCity.Size = new Size(37, 13);
            labelFCInvalidCity.TabIndex = 2;
            labelFCInvalidCity.Text = "FCCity";

            // labelFCInvalidStreet
            labelFCInvalidStreet.AutoSize = true;
            labelFCInvalidStreet.Location = new Point(5, 40);
            labelFCInvalidStreet.Name = "labelFCInvalidStreet";
            labelFCInvalidStreet.Size = new Size(48, 13);
            labelFCInvalidStreet.TabIndex = 1;
            labelFCInvalidStreet.Text = "FCStreet";

            // panelContactLimit
            panelContactLimit.Controls.Add(labelLimitLastName);
            panelContactLimit.Controls.Add(labelLimitMiddleName);
            panelContactLimit.Controls.Add(labelLimitEmail);
            panelContactLimit.Controls.Add(labelLimitCity);
            panelContactLimit.Controls.Add(labelLimitStreet);
            panelContactLimit.Controls.Add(labelLimitFirstName);
            panelContactLimit.Controls.Add(labelCharsRemaining);
            panelContactLimit.Controls.Add(textBoxLongField);
            panelContactLimit.Controls.Add(label12);
            panelContactLimit.Controls.Add(labelDisplayInQB);
            panelContactLimit.Controls.Add(label11);
            panelContactLimit.Controls.Add(labelWillNotChange);
            panelContactLimit.Controls.Add(labelDisplayFC);
            panelContactLimit.Controls.Add(labelLimitLine);
            panelContactLimit.Location = new Point(17, 101);
            panelContactLimit.Name = "panelContactLimit";
            panelContactLimit.Size = new Size(435, 223);
            panelContactLimit.TabIndex = 8;

            // labelLimitLastName
            labelLimitLastName.AutoSize = true;
            labelLimitLastName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLimitLastName.Location = new Point(5, 52);
            labelLimitLastName.Name = "labelLimitLastName";
            labelLimitLastName.Size = new Size(79, 15);
            labelLimitLastName.TabIndex = 21;
            labelLimitLastName.Text = "FCLastName";

            // labelLimitMiddleName
            labelLimitMiddleName.AutoSize = true;
            labelLimitMiddleName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLimitMiddleName.Location = new Point(5, 37);
            labelLimitMiddleName.Name = "labelLimitMiddleName";
            labelLimitMiddleName.Size = new Size(94, 15);
            labelLimitMiddleName.TabIndex = 20;
            labelLimitMiddleName.Text = "FCMiddleName";

            // labelLimitEmail
            labelLimitEmail.AutoSize = true;
            labelLimitEmail.Location = new Point(5, 93);
            labelLimitEmail.Name = "labelLimitEmail";
            labelLimitEmail.Size = new Size(45, 13);
            labelLimitEmail.TabIndex = 19;
            labelLimitEmail.Text = "FCEmail";

            // labelLimitCity
            labelLimitCity.AutoSize = true;
            labelLimitCity.Location = new Point(5, 80);
            labelLimitCity.Name = "labelLimitCity";
            labelLimitCity.Size = new Size(37, 13);
            labelLimitCity.TabIndex = 18;
            labelLimitCity.Text = "FCCity";

            // labelLimitStreet
            labelLimitStreet.AutoSize = true;
            labelLimitStreet.Location = new Point(5, 67);
            labelLimitStreet.Name = "labelLimitStreet";
            labelLimitStreet.Size = new Size(48, 13);
            labelLimitStreet.TabIndex = 17;
            labelLimitStreet.Text = "FCStreet";

            // labelLimitFirstName
            labelLimitFirstName.AutoSize = true;
            labelLimitFirstName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLimitFirstName.Location = new Point(5, 22);
            labelLimitFirstName.Name = "labelLimitFirstName";
            labelLimitFirstName.Size = new Size(79, 15);
            labelLimitFirstName.TabIndex = 16;
            labelLimitFirstName.Text = "FCFirstName";

            // labelCharsRemaining
            labelCharsRemaining.AutoSize = true;
            labelCharsRemaining.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelCharsRemaining.Location = new Point(285, 186);
            labelCharsRemaining.Name = "labelCharsRemaining";
            labelCharsRemaining.Size = new Size(130, 13);
            labelCharsRemaining.TabIndex = 15;
            labelCharsRemaining.Text = "### Characters remaining";

            // textBoxLongField
            textBoxLongField.Location = new Point(106, 139);
            textBoxLongField.MaxLength = 256;
            textBoxLongField.Multiline = true;
            textBoxLongField.Name = "textBoxLongField";
            textBoxLongField.Size = new Size(324, 45);
            textBoxLongField.TabIndex = 14;

            // label12
            label12.AutoSize = true;
            label12.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label12.Location = new Point(5, 138);
            label12.Name = "label12";
            label12.Size = new Size(81, 15);
            label12.TabIndex = 13;
            label12.Text = "Field Name";

            // labelDisplayInQB
            labelDisplayInQB.AutoSize = true;
            labelDisplayInQB.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDisplayInQB.Location = new Point(5, 116);
            labelDisplayInQB.Name = "labelDisplayInQB";
            labelDisplayInQB.Size = new Size(149, 15);
            labelDisplayInQB.TabIndex = 12;
            labelDisplayInQB.Text = "Display in QuickBooks";

            // label11
            label11.BorderStyle = BorderStyle.Fixed3D;
            label11.Location = new Point(7, 132);
            label11.Name = "label11";
            label11.Size = new Size(422, 2);
            label11.TabIndex = 10;

            // labelWillNotChange
            labelWillNotChange.AutoSize = true;
            labelWillNotChange.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelWillNotChange.Location = new Point(155, 3);
            labelWillNotChange.Margin = new Padding(0, 0, 3, 0);
            labelWillNotChange.Name = "labelWillNotChange";
            labelWillNotChange.Size = new Size(97, 15);
            labelWillNotChange.TabIndex = 9;
            labelWillNotChange.Text = "(will not change)";

            // labelDisplayFC
            labelDisplayFC.AutoSize = true;
            labelDisplayFC.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDisplayFC.Location = new Point(4, 3);
            labelDisplayFC.Margin = new Padding(3, 0, 0, 0);
            labelDisplayFC.Name = "labelDisplayFC";
            labelDisplayFC.Size = new Size(157, 15);
            labelDisplayFC.TabIndex = 8;
            labelDisplayFC.Text = "Display in Firm Central ";

            // labelLimitLine
            labelLimitLine.BorderStyle = BorderStyle.Fixed3D;
            labelLimitLine.Location = new Point(6, 20);
            labelLimitLine.Name = "labelLimitLine";
            labelLimitLine.Size = new Size(422, 2);
            labelLimitLine.TabIndex = 2;

            // panelContactInvalidChar
            panelContactInvalidChar.Controls.Add(labelFCInvalidEmail);
            panelContactInvalidChar.Controls.Add(labelFCInvalidCity);
            panelContactInvalidChar.Controls.Add(labelFCInvalidStreet);
            panelContactInvalidChar.Controls.Add(labelFCInvalidName);
            panelContactInvalidChar.Controls.Add(textBoxQBFieldInvalid);
            panelContactInvalidChar.Controls.Add(labelQBFieldInvalid);
            panelContactInvalidChar.Controls.Add(labelDisplayQBInvalid);
            panelContactInvalidChar.Controls.Add(labelContactInvalidLine2);
            panelContactInvalidChar.Controls.Add(labelFCInvalidNoChange);
            panelContactInvalidChar.Controls.Add(labelDisplayFCInvalid);
            panelContactInvalidChar.Controls.Add(panel4);
            panelContactInvalidChar.Controls.Add(labelContactInvalidLine);
            panelContactInvalidChar.Location = new Point(16, 103);
            panelContactInvalidChar.Name = "panelContactInvalidChar";
            panelContactInvalidChar.Size = new Size(435, 181);
            panelContactInvalidChar.TabIndex = 9;

            // textBoxQBFieldInvalid
            textBoxQBFieldInvalid.Location = new Point(105, 116);
            textBoxQBFieldInvalid.MaxLength = 256;
            textBoxQBFieldInvalid.Multiline = true;
            textBoxQBFieldInvalid.Name = "textBoxQBFieldInvalid";
            textBoxQBFieldInvalid.Size = new Size(324, 45);
            textBoxQBFieldInvalid.TabIndex = 14;

            // labelQBFieldInvalid
            labelQBFieldInvalid.AutoSize = true;
            labelQBFieldInvalid.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelQBFieldInvalid.Location = new Point(4, 119);
            labelQBFieldInvalid.Name = "labelQBFieldInvalid";
            labelQBFieldInvalid.Size = new Size(81, 15);
            labelQBFieldInvalid.TabIndex = 13;
            labelQBFieldInvalid.Text = "Field Name";

            // labelDisplayQBInvalid
            labelDisplayQBInvalid.AutoSize = true;
            labelDisplayQBInvalid.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDisplayQBInvalid.Location = new Point(4, 87);
            labelDisplayQBInvalid.Name = "labelDisplayQBInvalid";
            labelDisplayQBInvalid.Size = new Size(149, 15);
            labelDisplayQBInvalid.TabIndex = 12;
            labelDisplayQBInvalid.Text = "Display in QuickBooks";

            // labelContactInvalidLine2
            labelContactInvalidLine2.BorderStyle = BorderStyle.Fixed3D;
            labelContactInvalidLine2.Location = new Point(6, 104);
            labelContactInvalidLine2.Name = "labelContactInvalidLine2";
            labelContactInvalidLine2.Size = new Size(422, 2);
            labelContactInvalidLine2.TabIndex = 10;

            // labelFCInvalidNoChange
            labelFCInvalidNoChange.AutoSize = true;
            labelFCInvalidNoChange.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFCInvalidNoChange.Location = new Point(155, 2);
            labelFCInvalidNoChange.Margin = new Padding(0, 0, 3, 0);
            labelFCInvalidNoChange.Name = "labelFCInvalidNoChange";
            labelFCInvalidNoChange.Size = new Size(97, 15);
            labelFCInvalidNoChange.TabIndex = 9;
            labelFCInvalidNoChange.Text = "(will not change)";

            // labelDisplayFCInvalid
            labelDisplayFCInvalid.AutoSize = true;
            labelDisplayFCInvalid.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDisplayFCInvalid.Location = new Point(4, 2);
            labelDisplayFCInvalid.Margin = new Padding(3, 0, 0, 0);
            labelDisplayFCInvalid.Name = "labelDisplayFCInvalid";
            labelDisplayFCInvalid.Size = new Size(157, 15);
            labelDisplayFCInvalid.TabIndex = 8;
            labelDisplayFCInvalid.Text = "Display in Firm Central ";

            // panel4
            panel4.Controls.Add(label21);
            panel4.Controls.Add(textBox5);
            panel4.Controls.Add(label22);
            panel4.Controls.Add(label23);
            panel4.Controls.Add(textBox6);
            panel4.Controls.Add(label24);
            panel4.Controls.Add(textBox7);
            panel4.Controls.Add(label25);
            panel4.Controls.Add(comboBox4);
            panel4.Controls.Add(label26);
            panel4.Controls.Add(label27);
            panel4.Controls.Add(label28);
            panel4.Controls.Add(label29);
            panel4.Location = new Point(0, 156);
            panel4.Name = "panel4";
            panel4.Size = new Size(465, 170);
            panel4.TabIndex = 7;
            panel4.Visible = false;

            // label21
            label21.AutoSize = true;
            label21.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label21.ForeColor = Color.FromArgb(0, 192, 0);
            label21.Location = new Point(59, 116);
            label21.Margin = new Padding(0);
            label21.Name = "label21";
            label21.Size = new Size(14, 18);
            label21.TabIndex = 12;
            label21.Text = "*";

            // textBox5
            textBox5.Location = new Point(85, 114);
            textBox5.Name = "textBox5";
            textBox5.Size = new Size(226, 20);
            textBox5.TabIndex = 11;

            // label22
            label22.AutoSize = true;
            label22.Location = new Point(4, 119);
            label22.Name = "label22";
            label22.Size = new Size(58, 13);
            label22.TabIndex = 10;
            label22.Text = "Last Name";

            // label23
            label23.AutoSize = true;
            label23.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label23.ForeColor = Color.FromArgb(0, 192, 0);
            label23.Location = new Point(59, 68);
            label23.Margin = new Padding(0);
            label23.Name = "label23";
            label23.Size = new Size(14, 18);
            label23.TabIndex = 9;
            label23.Text = "*";

            // textBox6
            textBox6.Location = new Point(85, 90);
            textBox6.Name = "textBox6";
            textBox6.Size = new Size(226, 20);
            textBox6.TabIndex = 8;

            // label24
            label24.AutoSize = true;
            label24.Location = new Point(4, 94);
            label24.Name = "label24";
            label24.Size = new Size(69, 13);
            label24.TabIndex = 7;
            label24.Text = "Middle Name";

            // textBox7
            textBox7.Location = new Point(85, 66);
            textBox7.Name = "textBox7";
            textBox7.Size = new Size(226, 20);
            textBox7.TabIndex = 6;

            // label25
            label25.AutoSize = true;
            label25.Location = new Point(4, 69);
            label25.Name = "label25";
            label25.Size = new Size(57, 13);
            label25.TabIndex = 5;
            label25.Text = "First Name";

            // comboBox4
            comboBox4.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox4.FormattingEnabled = true;
            comboBox4.Items.AddRange(new object[] {"Mr.", "Mrs.", "Miss.", "Ms.", "Dr.", "Hon.", "Prof.", "Rev."});
            comboBox4.Location = new Point(85, 41);
            comboBox4.Name = "comboBox4";
            comboBox4.Size = new Size(226, 21);
            comboBox4.TabIndex = 4;

            // label26
            label26.AutoSize = true;
            label26.Location = new Point(4, 44);
            label26.Name = "label26";
            label26.Size = new Size(33, 13);
            label26.TabIndex = 3;
            label26.Text = "Prefix";

            // label27
            label27.AutoSize = true;
            label27.Location = new Point(17, 23);
            label27.Margin = new Padding(0, 0, 3, 0);
            label27.Name = "label27";
            label27.Size = new Size(251, 13);
            label27.TabIndex = 2;
            label27.Text = "Required fields. All fields are limited to 25 characters";

            // label28
            label28.AutoSize = true;
            label28.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label28.ForeColor = Color.FromArgb(0, 192, 0);
            label28.Location = new Point(6, 23);
            label28.Margin = new Padding(3, 0, 0, 0);
            label28.Name = "label28";
            label28.Size = new Size(13, 17);
            label28.TabIndex = 1;
            label28.Text = "*";

            // label29
            label29.AutoSize = true;
            label29.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label29.Location = new Point(4, 4);
            label29.Name = "label29";
            label29.Size = new Size(199, 15);
            label29.TabIndex = 0;
            label29.Text = "New Contact name must be unique";

            // labelContactInvalidLine
            labelContactInvalidLine.BorderStyle = BorderStyle.Fixed3D;
            labelContactInvalidLine.Location = new Point(6, 19);
            labelContactInvalidLine.Name = "labelContactInvalidLine";
            labelContactInvalidLine.Size = new Size(422, 2);
            labelContactInvalidLine.TabIndex = 2;

            // panelJobCharInvalidChar
            panelJobCharInvalidChar.Controls.Add(labelJobCharsRemaining);
            panelJobCharInvalidChar.Controls.Add(labelFCJobCustomer);
            panelJobCharInvalidChar.Controls.Add(labelFCJob);
            panelJobCharInvalidChar.Controls.Add(textBoxJobMattername);
            panelJobCharInvalidChar.Controls.Add(labelJobMatterName);
            panelJobCharInvalidChar.Controls.Add(labelJobDisplayQB);
            panelJobCharInvalidChar.Controls.Add(labelJobLine2);
            panelJobCharInvalidChar.Controls.Add(labelJobNoChange);
            panelJobCharInvalidChar.Controls.Add(labelJobDisplayFC);
            panelJobCharInvalidChar.Controls.Add(labelJobLine1);
            panelJobCharInvalidChar.Location = new Point(16, 103);
            panelJobCharInvalidChar.Name = "panelJobCharInvalidChar";
            panelJobCharInvalidChar.Size = new Size(435, 178);
            panelJobCharInvalidChar.TabIndex = 15;

            // labelJobCharsRemaining
            labelJobCharsRemaining.AutoSize = true;
            labelJobCharsRemaining.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelJobCharsRemaining.Location = new Point(216, 165);
            labelJobCharsRemaining.Name = "labelJobCharsRemaining";
            labelJobCharsRemaining.Size = new Size(130, 13);
            labelJobCharsRemaining.TabIndex = 15;
            labelJobCharsRemaining.Text = "### Characters remaining";

            // labelFCJobCustomer
            labelFCJobCustomer.AutoSize = true;
            labelFCJobCustomer.Location = new Point(9, 57);
            labelFCJobCustomer.Name = "labelFCJobCustomer";
            labelFCJobCustomer.Size = new Size(81, 13);
            labelFCJobCustomer.TabIndex = 15;
            labelFCJobCustomer.Text = "FCJobCustomer";

            // labelFCJob
            labelFCJob.AutoSize = true;
            labelFCJob.Location = new Point(5, 40);
            labelFCJob.Name = "labelFCJob";
            labelFCJob.Size = new Size(37, 13);
            labelFCJob.TabIndex = 1;
            labelFCJob.Text = "FCJob";

            // textBoxJobMattername
            textBoxJobMattername.Location = new Point(100, 116);
            textBoxJobMattername.MaxLength = 256;
            textBoxJobMattername.Multiline = true;
            textBoxJobMattername.Name = "textBoxJobMattername";
            textBoxJobMattername.Size = new Size(329, 45);
            textBoxJobMattername.TabIndex = 14;
            textBoxJobMattername.TextChanged += textBoxJobMattername_TextChanged;

            // labelJobMatterName
            labelJobMatterName.AutoSize = true;
            labelJobMatterName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelJobMatterName.Location = new Point(4, 119);
            labelJobMatterName.Name = "labelJobMatterName";
            labelJobMatterName.Size = new Size(90, 15);
            labelJobMatterName.TabIndex = 13;
            labelJobMatterName.Text = "Matter Name";

            // labelJobDisplayQB
            labelJobDisplayQB.AutoSize = true;
            labelJobDisplayQB.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelJobDisplayQB.Location = new Point(4, 87);
            labelJobDisplayQB.Name = "labelJobDisplayQB";
            labelJobDisplayQB.Size = new Size(149, 15);
            labelJobDisplayQB.TabIndex = 12;
            labelJobDisplayQB.Text = "Display in QuickBooks";

            // labelJobLine2
            labelJobLine2.BorderStyle = BorderStyle.Fixed3D;
            labelJobLine2.Location = new Point(6, 104);
            labelJobLine2.Name = "labelJobLine2";
            labelJobLine2.Size = new Size(422, 2);
            labelJobLine2.TabIndex = 10;

            // labelJobNoChange
            labelJobNoChange.AutoSize = true;
            labelJobNoChange.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelJobNoChange.Location = new Point(155, 2);
            labelJobNoChange.Margin = new Padding(0, 0, 3, 0);
            labelJobNoChange.Name = "labelJobNoChange";
            labelJobNoChange.Size = new Size(97, 15);
            labelJobNoChange.TabIndex = 9;
            labelJobNoChange.Text = "(will not change)";

            // labelJobDisplayFC
            labelJobDisplayFC.AutoSize = true;
            labelJobDisplayFC.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelJobDisplayFC.Location = new Point(4, 2);
            labelJobDisplayFC.Margin = new Padding(3, 0, 0, 0);
            labelJobDisplayFC.Name = "labelJobDisplayFC";
            labelJobDisplayFC.Size = new Size(157, 15);
            labelJobDisplayFC.TabIndex = 8;
            labelJobDisplayFC.Text = "Display in Firm Central ";

            // labelJobLine1
            labelJobLine1.BorderStyle = BorderStyle.Fixed3D;
            labelJobLine1.Location = new Point(6, 19);
            labelJobLine1.Name = "labelJobLine1";
            labelJobLine1.Size = new Size(422, 2);
            labelJobLine1.TabIndex = 2;

            // panelConflictDescription
            panelConflictDescription.BackColor = Color.LavenderBlush;
            panelConflictDescription.BorderStyle = BorderStyle.FixedSingle;
            panelConflictDescription.Controls.Add(pictureBox1);
            panelConflictDescription.Controls.Add(labelConflictDescription);
            panelConflictDescription.ForeColor = SystemColors.ControlText;
            panelConflictDescription.Location = new Point(17, 63);
            panelConflictDescription.Name = "panelConflictDescription";
            panelConflictDescription.Size = new Size(435, 34);
            panelConflictDescription.TabIndex = 2;

            // pictureBox1
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(19, 8);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(15, 19);
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;

            // labelConflictDescription
            labelConflictDescription.AutoSize = true;
            labelConflictDescription.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelConflictDescription.Location = new Point(36, 9);
            labelConflictDescription.Name = "labelConflictDescription";
            labelConflictDescription.Size = new Size(290, 15);
            labelConflictDescription.TabIndex = 0;
            labelConflictDescription.Text = "Contact name matches existing QuickBooks Contact";

            // ConflictResolutionDlg
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlLightLight;
            ClientSize = new Size(473, 383);
            Controls.Add(panelFooter);
            Controls.Add(panelContactInvalidChar);
            Controls.Add(panelJobCharInvalidChar);
            Controls.Add(panelContactLimit);
            Controls.Add(panelContact);
            Controls.Add(labelRemainingCount);
            Controls.Add(labelResolveItems);
            Controls.Add(panelConflictDescription);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Location = new Point(0, 1);
            MaximizeBox = false;
            Name = "ConflictResolutionDlg";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CyvaVio Firm Central";
            FormClosing += ConflictResolutionDlg_FormClosing;
            panelFooter.ResumeLayout(false);
            panelFooter.PerformLayout();
            panelContact.ResumeLayout(false);
            panelContact.PerformLayout();
            panelNewContactInfo.ResumeLayout(false);
            panelNewContactInfo.PerformLayout();
            panelNewCompanyInfo.ResumeLayout(false);
            panelNewCompanyInfo.PerformLayout();
            panelContactRadioBtns.ResumeLayout(false);
            panelContactRadioBtns.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panelFCContact.ResumeLayout(false);
            panelFCContact.PerformLayout();
            panelDisplayNameInputContainer.ResumeLayout(false);
            panelDisplayNameInputContainer.PerformLayout();
            panelDisplayNameInput.ResumeLayout(false);
            panelDisplayNameInput.PerformLayout();
            panelContactLimit.ResumeLayout(false);
            panelContactLimit.PerformLayout();
            panelContactInvalidChar.ResumeLayout(false);
            panelContactInvalidChar.PerformLayout();
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            panelJobCharInvalidChar.ResumeLayout(false);
            panelJobCharInvalidChar.PerformLayout();
            panelConflictDescription.ResumeLayout(false);
            panelConflictDescription.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Records AutoSize, Height and Visible for the form and nine controls.
        /// ResetControlDefaults restores only four heights and one AutoSize from this data; it sets
        /// the visibility flags it needs directly.
        /// </summary>
        private void SetControlDefaults() {
            DefaultControls.Add(Name, new DefaultControl {AutoSize = AutoSize, Height = Height, Visible = Visible});

            DefaultControls.Add(panelContact.Name, new DefaultControl {AutoSize = panelContact.AutoSize, Height = panelContact.Height, Visible = panelContact.Visible});

            DefaultControls.Add(panel2.Name, new DefaultControl {AutoSize = panel2.AutoSize, Height = panel2.Height, Visible = panel2.Visible});

            DefaultControls.Add(panelContactRadioBtns.Name, new DefaultControl {AutoSize = panelContactRadioBtns.AutoSize, Height = panelContactRadioBtns.Height, Visible = panelContactRadioBtns.Visible});

            DefaultControls.Add(panelConflictDescription.Name, new DefaultControl {AutoSize = panelConflictDescription.AutoSize, Height = panelConflictDescription.Height, Visible = panelConflictDescription.Visible});

            DefaultControls.Add(panelNewCompanyInfo.Name, new DefaultControl {AutoSize = panelNewCompanyInfo.AutoSize, Height = panelNewCompanyInfo.Height, Visible = panelNewCompanyInfo.Visible});

            DefaultControls.Add(panelNewContactInfo.Name, new DefaultControl {AutoSize = panelNewContactInfo.AutoSize, Height = panelNewContactInfo.Height, Visible = panelNewContactInfo.Visible});

            DefaultControls.Add(labelQBContact.Name, new DefaultControl {AutoSize = labelQBContact.AutoSize, Height = labelQBContact.Height, Visible = labelQBContact.Visible});

            DefaultControls.Add(labelQBContactLine.Name, new DefaultControl {AutoSize = labelQBContactLine.AutoSize, Height = labelQBContactLine.Height, Visible = labelQBContactLine.Visible});

            DefaultControls.Add(labelConflictDescription.Name, new DefaultControl {AutoSize = labelConflictDescription.AutoSize, Height = labelConflictDescription.Height, Visible = labelConflictDescription.Visible});
        }
        /// <summary>
        /// Reads the static WorkflowContext, so it must be called only after InitConflict has
        /// assigned it. The heights are restored before the footer is placed, because the footer's
        /// Y comes from panelContact's position plus its height. For example, 126 + 158 puts it at
        /// 284.
        /// </summary>
        private void ResetControlDefaults() {
            // Restores the stored do-for-all choice, so the checkbox shows the decision made on an
            // earlier conflict.
            checkBoxDoForAll.Checked = WorkflowContext.DoThisForAll;
            panel2.Visible = panelContactRadioBtns.Visible = true;
            panelNewCompanyInfo.Visible = panelNewContactInfo.Visible = false;
            labelQBContact.Visible = labelQBContactLine.Visible = true;

            DefaultControl item;

            // Each TryGetValue falls back to the current value when the key is missing, which
            // leaves that control as it is.
            panelContact.Height = DefaultControls.TryGetValue(panelContact.Name, out item) ? item.Height : panelContact.Height;
            panelConflictDescription.Height = DefaultControls.TryGetValue(panelConflictDescription.Name, out item) ? item.Height : panelConflictDescription.Height;
            labelConflictDescription.Height = DefaultControls.TryGetValue(labelConflictDescription.Name, out item) ? item.Height : labelConflictDescription.Height;
            Height = DefaultControls.TryGetValue(Name, out item) ? item.Height : Height;
            // SetVendorEmployeeNameConflictUi turns AutoSize off to wrap a longer message.
            // Restoring it here lets the normal one-line description size itself again.
            labelConflictDescription.AutoSize = DefaultControls.TryGetValue(labelConflictDescription.Name, out item) ? item.AutoSize : labelConflictDescription.AutoSize;

            panelFooter.Location = new Point(panelFooter.Location.X, panelContact.Location.Y + panelContact.Height);

            // Merge is the default choice, and it is re-enabled because the match setup disables
            // it for link conflicts and for QuickBooks ids already being processed.
            radioButtonMergeContacts.Checked = true;
            radioButtonMergeContacts.Enabled = true;
            checkBoxDoForAll.Enabled = true;
        }

        /// <summary>
        /// Assigns WorkflowContext before CommonInit because ResetControlDefaults reads it.
        /// CommonInit has removed both the customer and the job handler variants. Removing a
        /// delegate that is not attached does nothing, so after the additions below each control
        /// has only the customer variant.
        /// </summary>
        public void InitConflict(WorkflowContext workflowContext, Auditable<QBCustomer> item) {
            WorkflowContext = workflowContext;
            CommonInit();
            ErrorType = (ErrorCodes)Convert.ToInt32(item.ConflictErrorCode);
            Customer = item;
            // For example, a conflictIds count of 3 shows "3 remaining".
            labelRemainingCount.Text = workflowContext.conflictIds.Count + " remaining";

            buttonSaveCont.Click += buttonSaveCont_Click_Customer;
            // Hooked before SetContactLimitInfo fills textBoxLongField, so filling the box fires
            // this handler and the label shows the real remaining count.
            textBoxLongField.TextChanged += textBoxLongField_TextChanged_Customer;
            radioSaveAsNew.CheckedChanged += radioSaveAsNew_CheckedChanged_Customer;

            // A duplicate name is resolved without showing anything when all four conditions hold:
            // do-for-all was chosen earlier, the item is not in the LinkConflict state, it names a
            // conflicting QuickBooks id, and that id is not already in QbIdsProcessing. Otherwise
            // the match panel is filled for the user.
            if(ErrorType == ErrorCodes.NameIsNotUnique) {
                // LinkStatus is held as a string, so it is compared with the enum member's name
                // rather than with the enum value.
                if(workflowContext.DoThisForAll && item.LinkStatus != Enum.GetName(typeof(WorkflowContext.LinkStatus), WorkflowContext.LinkStatus.LinkConflict) && !string.IsNullOrEmpty(item.Context.ConflictingQBID) &&
                   !workflowContext.QbIdsProcessing.Contains(item.Context.ConflictingQBID)) {
                    ReturnValue = ReturnCodes.SaveAndContinue;
                } else {
                    SetContactMatchInfo();
                }
            } else if(ErrorType == ErrorCodes.StringTooLong) {
                SetContactLimitInfo();
            } else if(ErrorType == ErrorCodes.InvalidObjectName) {
                SetContactInvalidCharInfo();
            }
        }

        /// <summary>
        /// The job version of InitConflict. It follows the same order as the customer overload, and
        /// it also resets do-for-all on the first job this instance sees.
        /// </summary>
        public void InitConflict(WorkflowContext workflowContext, Auditable<QBJob> item) {
            WorkflowContext = workflowContext;
            CommonInit();
            ErrorType = (ErrorCodes)Convert.ToInt32(item.ConflictErrorCode);
            labelRemainingCount.Text = workflowContext.conflictIds.Count + " remaining";
            // Job is null only before the first job conflict on this instance. Clearing do-for-all
            // here means a choice made for customers does not carry over to the first job.
            if(Job == null) {
                workflowContext.DoThisForAll = checkBoxDoForAll.Checked = false; // Reset to false for first occurrence in queue
            }
            Job = item; // Sets the job, should not move this line below the next code block
            buttonSaveCont.Click += buttonSaveCont_Click_Job;
            textBoxLongField.TextChanged += textBoxLongField_TextChanged_Job;
            radioSaveAsNew.CheckedChanged += radioSaveAsNew_CheckedChanged_Job;

            if(ErrorType == ErrorCodes.NameIsNotUnique) {
                if(workflowContext.DoThisForAll && item.LinkStatus != Enum.GetName(typeof(WorkflowContext.LinkStatus), WorkflowContext.LinkStatus.LinkConflict) && !string.IsNullOrEmpty(item.Context.ConflictingQBID) &&
                   !workflowContext.QbIdsProcessing.Contains(item.Context.ConflictingQBID)) {
                    ReturnValue = ReturnCodes.SaveAndContinue;                    
                } else {
                    // Passes the job's context, so the lookup uses its QuickBooksClientId and
                    // Name.
                    SetJobMatchInfo(Job.Context);
                }
            }
            else if(ErrorType == ErrorCodes.StringTooLong) {
                // SetJobLimitInfo fills textBoxLongField after the job TextChanged handler is
                // hooked above, so the remaining-count label updates from the filled text.
                SetJobLimitInfo();
            } else if(ErrorType == ErrorCodes.InvalidObjectName) {
                SetJobInvalidCharInfo();
            }
        }

        /// <summary>
        /// Puts the form back to a neutral state for the next conflict. It defaults ReturnValue to
        /// Cancel, so closing without a button counts as cancel. It restores the layout, hides
        /// every content panel and drops the labelNewOnly label that the vendor setup may have
        /// added. It then unhooks every handler variant, so switching between customer and job
        /// conflicts on the same instance never leaves both attached.
        /// </summary>
        public void CommonInit() {
            CenterToScreen();
            ReturnValue = ReturnCodes.Cancel;
            ResetControlDefaults();

            radioButtonMergeContacts.Checked = true;
            panelContactLimit.Visible = false;
            panelContact.Visible = false;
            panelContactInvalidChar.Visible = false;
            panelJobCharInvalidChar.Visible = false;
            // RemoveByKey does nothing when no labelNewOnly child is present.
            panelContact.Controls.RemoveByKey("labelNewOnly");

            buttonSaveCont.Click -= buttonSaveCont_Click_Customer;
            buttonSaveCont.Click -= buttonSaveCont_Click_Job;
            textBoxLongField.TextChanged -= textBoxLongField_TextChanged_Customer;
            textBoxLongField.TextChanged -= textBoxLongField_TextChanged_Job;
            radioSaveAsNew.CheckedChanged -= radioSaveAsNew_CheckedChanged_Customer;
            radioSaveAsNew.CheckedChanged -= radioSaveAsNew_CheckedChanged_Job;
        }

        /// <summary>
        /// Handles a customer conflict according to its ErrorType. A duplicate name either
        /// validates the new-contact inputs or records the merge choice. A long or invalid field
        /// copies the edited value into ClientMetadata through reflection. Any failed check shows
        /// an error and returns while the form stays open.
        /// </summary>
        private void buttonSaveCont_Click_Customer(object sender, EventArgs e) {
            if(ErrorType == ErrorCodes.NameIsNotUnique) {
                // With no matching QuickBooks customer there is nothing to merge into, so a new
                // customer is the only outcome.
                CreateAsNew = qbContact == null || radioSaveAsNew.Checked;
                if(CreateAsNew) {
                    // && binds tighter than ||. A company contact needs a company name, and a
                    // person needs both first and last names. For example, an empty CompanyName
                    // with first name "Ann" and an empty last name fails the check.
                    if(!string.IsNullOrEmpty(Customer.Context.CompanyName) && string.IsNullOrEmpty(textBoxCompanyName.Text) || string.IsNullOrEmpty(Customer.Context.CompanyName) && (string.IsNullOrEmpty(textBoxFirstName.Text) || string.IsNullOrEmpty(textBoxLastName.Text))) {
                        MellaLor.Utilities.UI.PaMessageBox.ShowError("You are missing a manditory field.");
                        return;
                    } 
                    // If the radio was checked, unchecking it fires the customer radio handler,
                    // which hides the new-info panel and shrinks the heights before that handler
                    // is unhooked below.
                    radioSaveAsNew.Checked = false;
                } else if(Customer != null) {
                    // The merge path stores do-for-all on the shared context, and the next
                    // InitConflict reads it to auto-resolve matching duplicates.
                    WorkflowContext.DoThisForAll = checkBoxDoForAll.Checked;
                }
            } else if(ErrorType == ErrorCodes.StringTooLong || ErrorType == ErrorCodes.InvalidObjectName) {
                // An invalid-character conflict is edited in textBoxQBFieldInvalid, and a too-long
                // field in textBoxLongField.
                string value = ErrorType == ErrorCodes.InvalidObjectName ? textBoxQBFieldInvalid.Text : textBoxLongField.Text;
                if(!string.IsNullOrEmpty(value)) {
                    if(Customer != null) {
                        ClientMetadata = Customer.Context.ClientMetadata ?? new ClientExternalMetadata();
                        // Writes the value to the ClientExternalMetadata property with the same
                        // name as the conflicting field. If there is none, a company contact falls
                        // back to BusinessName. Otherwise no metadata field receives the value.
                        var prop = typeof(ClientExternalMetadata).GetProperty(Customer.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        if(prop != null) {
                            prop.SetValue(ClientMetadata, value, null);
                        } else if(!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                            prop = typeof(ClientExternalMetadata).GetProperty("BusinessName", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                            if(prop != null) {
                                prop.SetValue(ClientMetadata, value, null);
                            }
                        }
                        // Name is also written straight into the context, because that is the
                        // value sent to QuickBooks as the customer name.
                        if(Customer.FieldName.Equals("Name")) {
                            Customer.Context.Name = value;
                        }
                    } else {
                        MellaLor.Utilities.UI.PaMessageBox.ShowError("Customer null buttonSaveCont_Click_Customer " + ErrorType);
                        return;
                    }
                } else {
                    MellaLor.Utilities.UI.PaMessageBox.ShowError("You must enter a new field value.");
                    return;
                }
            }
            // Success path. The customer handlers are unhooked before DialogResult ends the
            // dialog, so the next conflict starts from a clean hookup.
            ReturnValue = ReturnCodes.SaveAndContinue;
            buttonSaveCont.Click -= buttonSaveCont_Click_Customer;
            textBoxLongField.TextChanged -= textBoxLongField_TextChanged_Customer;
            radioSaveAsNew.CheckedChanged -= radioSaveAsNew_CheckedChanged_Customer;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Handles a job conflict. A long or invalid field puts the edited value in
        /// JobMetadata.ShortName. A duplicate name either renames the job for creation or records
        /// the merge and do-for-all choice.
        /// </summary>
        private void buttonSaveCont_Click_Job(object sender, EventArgs e) {
            if(ErrorType == ErrorCodes.StringTooLong || ErrorType == ErrorCodes.InvalidObjectName) {
                string value = ErrorType == ErrorCodes.InvalidObjectName ? textBoxJobMattername.Text : textBoxLongField.Text;
                if(!string.IsNullOrEmpty(value)) {
                    if(Job == null) {
                        MellaLor.Utilities.UI.PaMessageBox.ShowError("Job null buttonSaveCont_Click_Job " + ErrorType);
                        return;
                    }
                    // The save applies the edited value only as ShortName; Job.Context.Name is not
                    // changed on this path.
                    JobMetadata = Job.Context.JobMetadata;
                    JobMetadata.ShortName = value;
                } else {
                    MellaLor.Utilities.UI.PaMessageBox.ShowError("You must enter a value.");
                    return;
                }
            } else if(ErrorType == ErrorCodes.NameIsNotUnique) {
                // Unlike customers, there is no forced create when QuickBooks returned no job;
                // only the radio decides.
                CreateAsNew = radioSaveAsNew.Checked;
                if(CreateAsNew) {
                    if(string.IsNullOrEmpty(textBoxDisplayNameInput.Text)) {
                        MellaLor.Utilities.UI.PaMessageBox.ShowError("You must provide a name.");
                        return;
                    }
                    // Equals is an ordinal, case-sensitive comparison, so changing only the letter
                    // case counts as a new name.
                    if(Job.Context.Name.Equals(textBoxDisplayNameInput.Text)) {
                        MellaLor.Utilities.UI.PaMessageBox.ShowError("You must provide a new name.");
                        return;
                    }
                    Job.Context.Name = textBoxDisplayNameInput.Text;
                    // A new name replaces the metadata entirely, with ShortName equal to the new
                    // name.
                    Job.Context.JobMetadata = new JobExternalMetadata {ShortName = Job.Context.Name};
                    // Unchecking fires radioSaveAsNew_CheckedChanged_Job, which hides the name
                    // container and shrinks panelContact and the form before the container is
                    // detached below.
                    radioSaveAsNew.Checked = false;
                } else if(Job != null) {
                    WorkflowContext.DoThisForAll = checkBoxDoForAll.Checked;
                }
            }
            ReturnValue = ReturnCodes.SaveAndContinue;
            buttonSaveCont.Click -= buttonSaveCont_Click_Job;
            textBoxLongField.TextChanged -= textBoxLongField_TextChanged_Job;
            radioSaveAsNew.CheckedChanged -= radioSaveAsNew_CheckedChanged_Job;
            textBoxDisplayNameInput.TextChanged -= textBoxDisplayNameInput_TextChanged;
            // Detaches the name container so the next conflict starts without it; the job radio
            // handler adds it again when needed.
            panelContact.Controls.Remove(panelDisplayNameInputContainer);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Next and Skip differ only in the ReturnValue handed to the caller. Both stay wired from
        /// the designer for the life of the form.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e) {
            radioSaveAsNew.Checked = false; // Must set false to get Customer context that doen't know about radio button
            ReturnValue = ReturnCodes.Next;
            DialogResult = DialogResult.OK;
        }

        private void buttonSkip_Click(object sender, EventArgs e) {
            radioSaveAsNew.Checked = false; // Must set false to get Customer context that doen't know about radio button
            ReturnValue = ReturnCodes.Skip;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Flags the whole sync as cancelled on the shared context. ReturnValue keeps the Cancel
        /// that CommonInit set, so the closing handler lets the form really close.
        /// </summary>
        private void linkLabelCancel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            WorkflowContext.SyncCancelled = true;
            Close();
        }

        /// <summary>
        /// Any result other than Cancel keeps the form alive and only hides it, so the instance can
        /// be shown for the next conflict. A modal dialog ends by its DialogResult and stays alive.
        /// </summary>
        private void ConflictResolutionDlg_FormClosing(object sender, FormClosingEventArgs e) {
            if(ReturnValue != ReturnCodes.Cancel && !Modal) {
                Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Fires on both check and uncheck, including when choosing Merge unchecks this radio. A
        /// company contact toggles the company panel and a person toggles the contact panel.
        /// Heights grow by the panel height when it appears and shrink by the same amount when it
        /// hides. For example, the contact panel (170) takes panelContact from 158 to 328 and back.
        /// </summary>
        private void radioSaveAsNew_CheckedChanged_Customer(object sender, EventArgs e) {
            if(!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                panelNewCompanyInfo.Visible = radioSaveAsNew.Checked;
            } else {
                panelNewContactInfo.Visible = radioSaveAsNew.Checked;
            }
            // Do-for-all is disabled while saving as new, because each new record needs its own
            // name typed in.
            checkBoxDoForAll.Enabled = !radioSaveAsNew.Checked;
            if(panelNewCompanyInfo.Visible) {
                panelContact.Height += panelNewCompanyInfo.Height;
                Height += panelNewCompanyInfo.Height;                
            } else if(panelNewContactInfo.Visible) {
                panelContact.Height += panelNewContactInfo.Height;
                Height += panelNewContactInfo.Height;
            } else if (!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                panelContact.Height -= panelNewCompanyInfo.Height;
                Height -= panelNewCompanyInfo.Height;
            } else {
                panelContact.Height -= panelNewContactInfo.Height;
                Height -= panelNewContactInfo.Height;
            }
            // Keeps the footer directly under panelContact after the resize. For example, 126 +
            // 328 puts it at 454.
            panelFooter.Location = new Point(panelFooter.Location.X, panelContact.Location.Y + panelContact.Height);
        }

        /// <summary>
        /// The job radio handler adds the display-name container to panelContact and shows it only
        /// while save-as-new is checked. On each call the box is refilled with the job's current
        /// name and the remaining count is recomputed. For example, a 30-character name gives 41 -
        /// 30 = 11. panelContact and the form then grow or shrink by the container's 130 pixels.
        /// </summary>
        private void radioSaveAsNew_CheckedChanged_Job(object sender, EventArgs e) {
            panelContact.Controls.Add(panelDisplayNameInputContainer);
            panelDisplayNameInputContainer.Visible = radioSaveAsNew.Checked;
            checkBoxDoForAll.Enabled = !radioSaveAsNew.Checked;
            textBoxDisplayNameInput.Text = Job.Context.Name;
            labelDisplayNameCharsRemaining.Text = string.Format("{0} Characters remaining", DISPLAY_NAME_LIMIT - textBoxDisplayNameInput.Text.Length);
            textBoxDisplayNameInput.TextChanged += textBoxDisplayNameInput_TextChanged;
            if(panelDisplayNameInputContainer.Visible) {
                panelContact.Height += panelDisplayNameInputContainer.Height;
                Height += panelDisplayNameInputContainer.Height;
            } else {
                panelContact.Height -= panelDisplayNameInputContainer.Height;
                Height -= panelDisplayNameInputContainer.Height;
            }
            panelFooter.Location = new Point(panelFooter.Location.X, panelContact.Location.Y + panelContact.Height);
        }

        /// <summary>
        /// Remaining = FieldLimit - current length. SetContactLimitInfo sets MaxLength to
        /// FieldLimit, so typing alone cannot push the count below zero. For example, a limit of 41
        /// with 12 characters shows 29.
        /// </summary>
        private void textBoxLongField_TextChanged_Customer(object sender, EventArgs e) {
            if(Customer != null) {
                labelCharsRemaining.Text = string.Format("{0} Characters remaining", Customer.FieldLimit - textBoxLongField.Text.Length);
            }
        }

        /// <summary>
        /// Same count as the customer handler, using the job's FieldLimit.
        /// </summary>
        private void textBoxLongField_TextChanged_Job(object sender, EventArgs e) {
            if(Job != null) {
                labelCharsRemaining.Text = string.Format("{0} Characters remaining", Job.FieldLimit - textBoxLongField.Text.Length);
            }
        }

        /// <summary>
        /// Wired in the designer rather than per conflict, so it also fires while
        /// SetJobInvalidCharInfo fills the box. The Job check covers an event raised before any job
        /// is set.
        /// </summary>
        private void textBoxJobMattername_TextChanged(object sender, EventArgs e) {
            if (Job != null) {
                labelJobCharsRemaining.Text = string.Format("{0} Characters remaining", Job.FieldLimit - textBoxJobMattername.Text.Length);
            }
        }

        /// <summary>
        /// Counts against DISPLAY_NAME_LIMIT rather than the job's FieldLimit, because this box
        /// holds the new matter name.
        /// </summary>
        private void textBoxDisplayNameInput_TextChanged(object sender, EventArgs e) {
            if(Job != null) {
                labelDisplayNameCharsRemaining.Text = string.Format("{0} Characters remaining", DISPLAY_NAME_LIMIT - textBoxDisplayNameInput.Text.Length);
            }
        }

        /// <summary>
        /// Fills the limit panel for a customer field. For example, FieldName "City" with limit 31
        /// gives "City exceeds the 31 character limit.". The stored value is read from QBCustomer,
        /// or from the shipping QBAddress, and cut to the limit. Setting the text fires the
        /// customer TextChanged handler, so the label ends at FieldLimit minus the cut length, "0
        /// Characters remaining" in this example.
        /// </summary>
        private void SetContactLimitInfo() {
            labelConflictDescription.Text = Customer.FieldName + " exceeds the " + Customer.FieldLimit + " character limit.";
            labelCharsRemaining.Text = string.Format("{0} Characters remaining", Customer.FieldLimit);
            label12.Text = Customer.FieldName;

            var custCtxtPropInfo = typeof(QBCustomer).GetProperty(Customer.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // A middle name is cut to one character, so "Alexander" becomes "A". Substring needs
            // the value to be at least limit characters long.
            int limit = Customer.FieldName.ToLower() == "middlename" ? 1 : Customer.FieldLimit;
            if(custCtxtPropInfo != null) {
                var custCtxtProp = custCtxtPropInfo.GetValue(Customer.Context, null);
                textBoxLongField.Text = custCtxtProp.ToString().Substring(0, limit);
            } else {
                // Fields not found on QBCustomer are looked up on QBAddress and read from the
                // shipping address.
                var shpAddyPropInfo = typeof(QBAddress).GetProperty(Customer.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var shippingAdd = shpAddyPropInfo.GetValue(Customer.Context.ShippingAddress, null);
                textBoxLongField.Text = shippingAdd.ToString().Substring(0, limit);
            }

            textBoxLongField.MaxLength = Customer.FieldLimit;

            labelLimitFirstName.Text = Customer.Context.FCFirstName;
            // For a company the middle-name slot shows the FC company name instead.
            labelLimitMiddleName.Text = !string.IsNullOrEmpty(Customer.Context.FCCompanyName) ? Customer.Context.FCCompanyName : Customer.Context.FCMiddleName;
            labelLimitLastName.Text = Customer.Context.FCLastName;
            labelLimitEmail.Text = Customer.Context.FCEmail;

            if(Customer.Context.ShippingAddress != null) {
                // Address lines are joined with ", " and empty lines are skipped. For example, "1
                // Main", "" and "Suite 2" give "1 Main, Suite 2".
                var sbFcStreet = new StringBuilder(Customer.Context.ShippingAddress.FCAddressLine1);
                if(!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine2)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine2);
                }
                if(!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine3)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine3);
                }
                labelLimitStreet.Text = sbFcStreet.ToString();
                labelLimitCity.Text = Customer.Context.ShippingAddress.FCCity + ", " + Customer.Context.ShippingAddress.FCStateCode + " " + Customer.Context.ShippingAddress.FCZip;
            } else {
                labelLimitStreet.Text = labelLimitCity.Text = string.Empty;
            }

            panelContactLimit.Visible = true;
            // Moves the footer below the limit panel, to 101 + 223 = 324.
            panelFooter.Location = new Point(panelFooter.Location.X, panelContactLimit.Location.Y + panelContactLimit.Height);
        }

        /// <summary>
        /// Reuses the contact limit panel for a job. A field named "Name" is shown as "Matter
        /// Name". The box is filled from Job.Context.Name whatever the field is, and Math.Min keeps
        /// short names whole while cutting long ones. For example, a limit of 41 with a
        /// 50-character name keeps the first 41 characters.
        /// </summary>
        private void SetJobLimitInfo() {
            string fieldName = Job.FieldName.Equals("Name") ? "Matter Name" : Job.FieldName;
            labelConflictDescription.Text = string.Format("{0} exceeds the {1} character limit.", fieldName, Job.FieldLimit.ToString());
            labelCharsRemaining.Text = string.Format("{0} Characters remaining", Job.FieldLimit);
            label12.Text = fieldName;
            textBoxLongField.Text = Job.Context.Name.ToString().Substring(0, Math.Min(Job.FieldLimit, Job.Context.Name.ToString().Length));
            // Only the first row is used, for the client name; the other contact rows are blanked.
            labelLimitFirstName.Text = Job.Context.ClientName;
            labelLimitMiddleName.Text = labelLimitLastName.Text = labelLimitEmail.Text = string.Empty;
            labelLimitStreet.Text = labelLimitCity.Text = string.Empty;
            textBoxLongField.MaxLength = Job.FieldLimit;
            panelContactLimit.Visible = true;
            panelFooter.Location = new Point(panelFooter.Location.X, panelContactLimit.Location.Y + panelContactLimit.Height);            
        }

        /// <summary>
        /// Fills the job invalid-character panel. The footer keeps the position
        /// ResetControlDefaults gave it. Filling textBoxJobMattername fires its designer-wired
        /// handler, which replaces the initial full-limit count with FieldLimit minus the filled
        /// length.
        /// </summary>
        private void SetJobInvalidCharInfo() {
            labelJobCharsRemaining.Text  = string.Format("{0} Characters remaining", Job.FieldLimit);
            string fieldName = Job.FieldName.Equals("Name") ? "Matter Name" : Job.FieldName;
            labelConflictDescription.Text = string.Format("{0} includes invalid character {1}.", fieldName, Job.InvalidChar);
            labelJobMatterName.Text = fieldName;
            labelFCJobCustomer.Text = Job.Context.ClientName;
            labelFCJob.Text = Job.Context.FCName;

            // If QBJob has no property with the field's name, the box stays empty for the user to
            // type into.
            var itemProperty = typeof(QBJob).GetProperty(Job.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            textBoxJobMattername.Text = string.Empty;
            if(itemProperty != null) {
                var propertyItem = itemProperty.GetValue(Job.Context, null);
                textBoxJobMattername.Text = propertyItem.ToString();
            }
            textBoxJobMattername.MaxLength = Job.FieldLimit;

            panelJobCharInvalidChar.Visible = true;
        }

        /// <summary>
        /// Fills the contact invalid-character panel. The FC side shows the company name or "first
        /// last", the joined street, a city line built from city, state code and country code, and
        /// the email. The QuickBooks side holds the full stored value, read from QBCustomer or the
        /// shipping QBAddress, for editing.
        /// </summary>
        private void SetContactInvalidCharInfo() {
            labelConflictDescription.Text = string.Format("{0} includes invalid character {1} .", Customer.FieldName, Customer.InvalidChar);
            panelContactInvalidChar.Visible = true;

            labelFCInvalidName.Text = !string.IsNullOrEmpty(Customer.Context.FCCompanyName) ? Customer.Context.FCCompanyName : Customer.Context.FCFirstName + " " + Customer.Context.FCLastName;
            if(Customer.Context.ShippingAddress != null) {
                var sbFcStreet = new StringBuilder(Customer.Context.ShippingAddress.FCAddressLine1);
                if(!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine2)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine2);
                }
                if(!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine3)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine3);
                }
                labelFCInvalidStreet.Text = sbFcStreet.ToString();
                labelFCInvalidCity.Text = Customer.Context.ShippingAddress.FCCity + ", " + Customer.Context.ShippingAddress.FCStateCode + Customer.Context.ShippingAddress.FCCountryCode;
            } else {
                labelFCInvalidStreet.Text = labelFCInvalidCity.Text = string.Empty;
            }
            labelFCInvalidEmail.Text = Customer.Context.FCEmail;

            // Same lookup as the limit case, but without cutting, because the user only needs to
            // remove the bad character.
            var custCtxtPropInfo = typeof(QBCustomer).GetProperty(Customer.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            textBoxQBFieldInvalid.Text = string.Empty;
            if(custCtxtPropInfo != null) {
                var custCtxtProp = custCtxtPropInfo.GetValue(Customer.Context, null);
                textBoxQBFieldInvalid.Text = custCtxtProp.ToString();
            } else {
                var shpAddyPropInfo = typeof(QBAddress).GetProperty(Customer.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var shippingAdd = shpAddyPropInfo.GetValue(Customer.Context.ShippingAddress, null);
                textBoxQBFieldInvalid.Text = shippingAdd.ToString();
            }
            labelQBFieldInvalid.Text = Customer.FieldName;
        }

        /// <summary>
        /// Fills the duplicate-name panel. After clearing the new-contact inputs it shows the FC
        /// side and looks up a QuickBooks customer with the same Name. With no match the name
        /// belongs to some other QuickBooks entity, so only creating a new customer is offered.
        /// With a match the QuickBooks side is shown and the new-contact inputs start from the
        /// matched record's names.
        /// </summary>
        private void SetContactMatchInfo() {
            labelConflictDescription.Text = "Contact name matches existing QuickBooks Contact";
            panelContact.Visible = true;
            textBoxFirstName.Text = textBoxMiddleName.Text = textBoxLastName.Text = string.Empty;
            comboBoxPrefix.Text = string.Empty;
            comboBoxPrefix.SelectedItem = null;

            labelFCName.Text = !string.IsNullOrEmpty(Customer.Context.FCCompanyName) ? Customer.Context.FCCompanyName : Customer.Context.FCFirstName + " " + Customer.Context.FCLastName;
            if(Customer.Context.ShippingAddress != null) {
                var sbFcStreet = new StringBuilder(Customer.Context.ShippingAddress.FCAddressLine1);
                if (!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine2)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine2);
                }
                if (!string.IsNullOrEmpty(Customer.Context.ShippingAddress.FCAddressLine3)) {
                    sbFcStreet.Append(", " + Customer.Context.ShippingAddress.FCAddressLine3);
                }
                labelFCStreet.Text = sbFcStreet.ToString();
                labelFCCity.Text = Customer.Context.ShippingAddress.FCCity + ", " + Customer.Context.ShippingAddress.FCStateCode + " " + Customer.Context.ShippingAddress.FCZip;
            } else {
                labelFCStreet.Text = labelFCCity.Text = string.Empty;
            }

            labelFCEmail.Text = Customer.Context.FCEmail; 

            // Sets the qbContact property that the save handler later tests for null.
            qbContact = Facade.GetCustomersByName(Customer.Context.Name);
            if(qbContact == null) {
                SetVendorEmployeeNameConflictUi();
            } else {
                SetContactNameConflictUi(qbContact.QuickBookId);
                if(!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                    textBoxCompanyName.Text = qbContact.Name;
                } else {
                    textBoxFirstName.Text = qbContact.FirstName;
                    textBoxMiddleName.Text = qbContact.MiddleName;
                    textBoxLastName.Text = qbContact.LastName;
                    comboBoxPrefix.Text = qbContact.Prefix;
                }
            }
        }

        /// <summary>
        /// Shows the matched QuickBooks customer and records its id in CustomerId. The city line
        /// drops the leading city when it is empty, giving "TX 78701" instead of "Austin, TX
        /// 78701". Merge and do-for-all are disabled when the item is a link conflict or the
        /// conflicting id is already in QbIdsProcessing.
        /// </summary>
        private void SetContactNameConflictUi(string qbConflictingId) {
            CustomerId = qbContact.QuickBookId;
            labelQBName.Text = qbContact.Name;
            if(qbContact.ShippingAddress != null) {
                var sbQbStreet = new StringBuilder(qbContact.ShippingAddress.AddressLine1);
                if(!string.IsNullOrEmpty(qbContact.ShippingAddress.AddressLine2)) {
                    sbQbStreet.Append(", " + qbContact.ShippingAddress.AddressLine2);
                }
                if(!string.IsNullOrEmpty(qbContact.ShippingAddress.AddressLine3)) {
                    sbQbStreet.Append(", " + qbContact.ShippingAddress.AddressLine3);
                }
                labelQBStreet.Text = sbQbStreet.ToString();
                labelQBCity.Text = string.IsNullOrEmpty(qbContact.ShippingAddress.City) ? qbContact.ShippingAddress.StateCode + " " + qbContact.ShippingAddress.Zip : qbContact.ShippingAddress.City + ", " + qbContact.ShippingAddress.StateCode + " " + qbContact.ShippingAddress.Zip;
            } else {
                labelQBStreet.Text = labelQBCity.Text = string.Empty;
            }
            labelQBEmail.Text = string.IsNullOrEmpty(qbContact.Email) ? string.Empty : qbContact.Email;

            if(Customer.LinkStatus == Enum.GetName(typeof(WorkflowContext.LinkStatus), WorkflowContext.LinkStatus.LinkConflict) || WorkflowContext.QbIdsProcessing.Contains(qbConflictingId)) {
                radioButtonMergeContacts.Checked = false;
                radioButtonMergeContacts.Enabled = false;
                checkBoxDoForAll.Enabled = false;
            }
        }

        /// <summary>
        /// Layout for a name that matches a non-customer entity. It hides the QuickBooks side and
        /// the radio group, enlarges the description box to wrap a longer message, and opens the
        /// new-info panel. It then adds a labelNewOnly label just above that panel. For example, a
        /// person gives panelContact 158 + 170 = 328, and the label's Y is 328 - (170 + 25) = 133.
        /// CommonInit removes the label by that name.
        /// </summary>
        private void SetVendorEmployeeNameConflictUi() {
            panel2.Visible = labelQBContact.Visible = labelQBContactLine.Visible = panelContactRadioBtns.Visible = false;
            panelConflictDescription.Size = new Size(435, 54);
            // Turning AutoSize off keeps the fixed 390x40 size, so the message wraps onto two
            // lines.
            labelConflictDescription.AutoSize = false;
            labelConflictDescription.Size = new Size(390, 40);
            labelConflictDescription.Text = "Client name matches existing QuickBooks non-customer entity.  (Example: vendor or employee)";

            // Add the New Contact/Company
            int addedHeight = SetNewContactOrCompanyUI();
            var newLabelNewOnly =
                new Label {
                    Name = "labelNewOnly",
                    Anchor = AnchorStyles.None,
                    AutoSize = true,
                    Location = new Point(4, panelContact.Height - (addedHeight + 25)),
                    Text = "Edit in Firm Central and save as a new customer in QuickBooks"
                };
            panelContact.Controls.Add(newLabelNewOnly);
            panelFooter.Location = new Point(panelFooter.Location.X, panelContact.Location.Y + panelContact.Height);
        }

        /// <summary>
        /// Opens the company or the person panel according to CompanyName, grows panelContact and
        /// the form by its height, and prefills the inputs from the customer's own values. It
        /// returns the added height so the caller can place its label.
        /// </summary>
        private int SetNewContactOrCompanyUI() {
            if(!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                panelNewCompanyInfo.Visible = true;

                panelContact.Height += panelNewCompanyInfo.Height;
                Height += panelNewCompanyInfo.Height;

                textBoxCompanyName.Text = Customer.Context.CompanyName;

                return panelNewCompanyInfo.Height;
            }

            panelNewContactInfo.Visible = true;

            panelContact.Height += panelNewContactInfo.Height;
            Height += panelNewContactInfo.Height;

            textBoxFirstName.Text = Customer.Context.FirstName;
            textBoxMiddleName.Text = Customer.Context.MiddleName;
            textBoxLastName.Text = Customer.Context.LastName;
            comboBoxPrefix.Text = Customer.Context.Prefix;

            return panelNewContactInfo.Height;
        }

        /// <summary>
        /// Rewords the contact panel for a job by text replacement and shows the QuickBooks job
        /// found under the same client id and name. Nothing restores the replaced words, so later
        /// conflicts on this instance keep the job wording. The email and city rows are hidden. The
        /// street rows show the parent full name on the QuickBooks side and the client name on the
        /// FC side.
        /// </summary>
        private void SetJobMatchInfo(QBJob job) {
            labelConflictDescription.Text = "Matter name matches existing QuickBooks job for this client.";
            labelFCContact.Text = labelFCContact.Text.Replace("Contact", "Matter");
            labelQBContact.Text = labelQBContact.Text.Replace("Contact", "Job");
            radioButtonMergeContacts.Text = radioButtonMergeContacts.Text.Replace("Contacts", "Matters");
            checkBoxDoForAll.Text = checkBoxDoForAll.Text.Replace("contacts", "matters");
            radioSaveAsNew.Text = radioSaveAsNew.Text.Replace("Contact", "Matter");
            panelContactLimit.Visible = false;
            panelContact.Visible = true;
            panelContactInvalidChar.Visible = false;

            // A local ICustomerRet from the QuickBooks SDK, separate from the qbContact property.
            ICustomerRet qbContact = Facade.GetQuickbooksJob(job.QuickBooksClientId, job.Name);

            textBoxFirstName.Text = textBoxMiddleName.Text = textBoxLastName.Text = string.Empty;
            comboBoxPrefix.Text = string.Empty;
            comboBoxPrefix.SelectedItem = null;

            labelQBEmail.Visible = labelQBCity.Visible = false;
            labelFCEmail.Visible = labelFCCity.Visible = false;

            if(qbContact != null) {
                labelQBName.Text = qbContact.Name.SafeGetValue();
                labelQBStreet.Text = qbContact.ParentRef.FullName.SafeGetValue();
            } else {
                labelQBName.Text = labelQBStreet.Text = string.Empty;
            }

            labelFCName.Text = job.FCName;
            labelFCStreet.Text = job.ClientName;

            // Merge and do-for-all are disabled for a link conflict, or when the found job's
            // ListID is already in QbIdsProcessing.
            if(Job.LinkStatus == Enum.GetName(typeof(WorkflowContext.LinkStatus), WorkflowContext.LinkStatus.LinkConflict) || 
                (qbContact != null && WorkflowContext.QbIdsProcessing.Contains(qbContact.ListID.SafeGetValue()))) {
                radioButtonMergeContacts.Checked = false;
                radioButtonMergeContacts.Enabled = false;
                checkBoxDoForAll.Enabled = false;
            }
        }

        /// <summary>
        /// Writes the new-contact inputs into Customer.Context and returns that same context, with
        /// QuickBookId emptied. A company takes its name from textBoxCompanyName. A person's Name
        /// is built as first, optional middle, then last, each joined by a space. For example,
        /// "Ann", "Marie" and "Lee" give "Ann Marie Lee", and with no middle name the result is
        /// "Ann Lee".
        /// </summary>
        public QBCustomer CreateQBCustomer() {
            string fullName;

            if(!string.IsNullOrEmpty(Customer.Context.CompanyName)) {
                ClientMetadata = new ClientExternalMetadata {
                    BusinessName = textBoxCompanyName.Text
                };
                Customer.Context.CompanyName = Customer.Context.Name = textBoxCompanyName.Text;
            } else {
                ClientMetadata = new ClientExternalMetadata {
                    FirstName = textBoxFirstName.Text,
                    LastName = textBoxLastName.Text,
                    MiddleName = textBoxMiddleName.Text,
                    Prefix = comboBoxPrefix.Text
                };
                fullName = string.Empty;
                // Prefix and middle name are copied only when non-empty, so an empty input leaves
                // the context's existing value in place.
                if(!string.IsNullOrEmpty(ClientMetadata.Prefix)) {
                    Customer.Context.Prefix = ClientMetadata.Prefix;
                }
                Customer.Context.FirstName = fullName = ClientMetadata.FirstName;
                if (!string.IsNullOrEmpty(ClientMetadata.MiddleName)) {
                    Customer.Context.MiddleName = ClientMetadata.MiddleName;
                    fullName = fullName + " " + ClientMetadata.MiddleName;
                }
                Customer.Context.LastName = ClientMetadata.LastName;
                fullName = fullName + " " + ClientMetadata.LastName;
                if(!string.IsNullOrEmpty(ClientMetadata.Suffix)) {
                    Customer.Context.Suffix = ClientMetadata.Suffix;
                }
                Customer.Context.Name = fullName;
            }
            Customer.Context.QuickBookId = string.Empty;
            return Customer.Context;
        }
    }
}
