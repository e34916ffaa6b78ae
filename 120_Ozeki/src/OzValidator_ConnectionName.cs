/*
 * Two form validators check a submitted connection name before it is accepted. Each rejects an
 * empty value and, on a create form, a value that differs from the object's current name, then
 * takes the first connection carrying the submitted name and accepts the value when that
 * connection is the one being edited, matched by ID. OzValidator_ConnectionNameLocal also demands
 * email form and compares NameAtDomain; OzValidator_ConnectionNameDuplication accepts any
 * OzManagedItemWithName and compares Name.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class OzValidator_ConnectionNameLocal : OzValidator
    {
        public override string LongDescription
        {
            get
            {
                return "This name is already in use";
            }
        }

        #region Validation
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string value = param.ToString();
            
            if (string.IsNullOrEmpty(value))
            {
                errorMessage = "This value cannot be empty";
                return false;                
            }

            // The name must pass CyneTraStrings.IsEmail2, in the form user@localhost.
            if (!CyneTraStrings.IsEmail2(value))
            {
                errorMessage = "Please provide in email format. e.g. user@localhost.";
                return false; 
            }                            

            // The object under validation must be an OzC; anything else is rejected before the
            // name lookup.
            OzC connection = this.Object as OzC;
            if (connection == null)
            {
                errorMessage = "Cannot determine object type";
                return false;
            }

            OzGPC_GForm form = sender as OzGPC_GForm;
            // On a create form the name must equal what the object already holds, so an edited
            // value fails here.
            if (form != null && form.ActionType == OzGPC_GForm.OzGFormActionType.New)
            {                
                if (connection.NameAtDomain != value)
                {
                    errorMessage = "This value cannot be changed";
                    return false;                    
                }
            }
            
            OzC c = OzConnectionManager.Instance.Select().Where(x => x.NameAtDomain == value).First();            
            if (c == null)
            {
                return true;
            }

            // A match with the same ID is the connection being edited, so keeping its own name is
            // not reported as a duplicate.
            if (c.ID == connection.ID)
            {
                return true;
            }

            errorMessage = "This name is already in use";
            return false;
        }
        #endregion
    }

    public class OzValidator_ConnectionNameDuplication : OzValidator
    {
        public override string LongDescription
        {
            get
            {
                return "This name is already in use";
            }
        }

        #region Validation
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string value = param.ToString();

            if (string.IsNullOrEmpty(value))
            {
                errorMessage = "This value cannot be empty";
                return false;    
            }
                                              
            // Any named managed item is accepted here, not only connections.
            OzManagedItemWithName connection = this.Object as OzManagedItemWithName;
            if (connection == null)
            {
                errorMessage = "Cannot determine object type";
                return false;  
            }

            OzGPC_GForm form = sender as OzGPC_GForm;
            // On a create form the submitted value must equal the object's current Name (on a
            // connection, whose NameAtDomain box carries this check, its name@domain).
            if (form != null && form.ActionType == OzGPC_GForm.OzGFormActionType.New)
            {
                if (((connection as OzC)?.NameAtDomain ?? connection.Name) != value)
                {
                    errorMessage = "This value cannot be changed";
                    return false;
                }
            }

            // Connections are searched by Name, not NameAtDomain, whichever form field carries
            // this validator.
            OzC c = OzConnectionManager.Instance.Select().Where(x => x.Name == value).First();
            if (c == null)
            {
                return true;
            }

            // As in the other validator, a match with the edited item's own ID is accepted.
            if (c.ID == connection.ID)
            {
                return true;
            }

            errorMessage = "This name is already in use";
            return false;    
        }
        #endregion
    }
}
