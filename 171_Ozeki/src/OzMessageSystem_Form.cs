/*
 * Builds and reads the FORM system messages that carry forms and their answers. The three
 * CreateFormMessage overloads differ in how the receiver finds the type: a registration sends only
 * its full type name, while a user form or managed item also exports the form definition under
 * TypeSerialized. Parse reads back the Data answer, and DisplayFormMessage turns a FORM message
 * into a view.
 */
using Ozeki.Ext.P2P;
using Ozeki.Ext.P2P.GUI;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public static class OzMessageSystem_Form
    {
        public const String SYSMSG_FORM = "FORM";
        public const String KEY_Type = "Type";
        public const String KEY_OriginalType = "OriginalType";
        public const String KEY_TypeSerialized = "TypeSerialized";
        public const String KEY_Name = "Name";
        public const String KEY_Status = "Status";
        public const String KEY_Date = "Date";
        public const String KEY_Data = "Data";

        /// <summary>
        /// Deserializes the Data answer using the type named by OriginalType, which only the
        /// managed-item overload sets; returns null for non-system messages, missing Data, or a
        /// result that is not a managed item.
        /// </summary>
        public static OzManagedItem Parse(OzMessage msg)
        {
            if (!msg.IsSystemMessage()) return null;
            OzMessageSystem sysmsg = OzMessageSystem.Decode(msg.Text);
            if (!sysmsg.Params.ContainsKey(KEY_Data)) return null;
            String formData;
            sysmsg.Params.TryGetValue(KEY_Data, out formData);
            String formType;
            sysmsg.Params.TryGetValue(KEY_OriginalType, out formType);
            Type t = OzReflection.FindTypeByNameCached(formType);

            object obj = OzSerialize.DeserializeJsonEnv(formData, t, null);
            if (obj == null) return null;
            return obj as OzManagedItem;
        }

        /// <summary>
        /// Carries no TypeSerialized, which is how OzChatForms tells registered-form answers apart
        /// from user-form answers.
        /// </summary>
        public static string CreateFormMessage(OzFormRegistration formReg)
        {
            OzMessageSystem sysmsg = new OzMessageSystem() { Command = SYSMSG_FORM };
            sysmsg.Params.TryAdd("Forgettable", "false");
            sysmsg.Params.TryAdd("GUIMessage", "True");
            sysmsg.Params.TryAdd(KEY_Type, formReg.FormType);
            sysmsg.Params.TryAdd(KEY_Name, formReg.Name);
            return sysmsg.Encode();
        }

        public static string CreateFormMessage(OzUserForm userForm, bool randomType = false)
        {
            OzMessageSystem sysmsg = new OzMessageSystem() { Command = SYSMSG_FORM };
            sysmsg.Params.TryAdd("Forgettable", "false");
            sysmsg.Params.TryAdd("GUIMessage", "True");
            sysmsg.Params.TryAdd(KEY_Type, randomizeName(userForm.CreateType().Name, randomType));
            sysmsg.Params.TryAdd(KEY_TypeSerialized, OzUserFormManager.Instance.Export(userForm));
            sysmsg.Params.TryAdd(KEY_Name, userForm.Name);
            return sysmsg.Encode();
        }

        /// <summary>
        /// Converts the item to a user form and also records the item's own type name as
        /// OriginalType for Parse.
        /// </summary>
        public static string CreateFormMessage(OzManagedItem managedItem, bool randomType = false)
        {
            OzUserForm UserForm = OzUserFormManager.createUserFormFromManagedItem(managedItem);

            OzMessageSystem sysmsg = new OzMessageSystem() { Command = SYSMSG_FORM };
            sysmsg.Params.TryAdd("Forgettable", "false");
            sysmsg.Params.TryAdd("GUIMessage", "True");
            sysmsg.Params.TryAdd(KEY_OriginalType, managedItem.GetType().Name);
            sysmsg.Params.TryAdd(KEY_Type, randomizeName(UserForm.CreateType().Name, randomType));
            sysmsg.Params.TryAdd(KEY_TypeSerialized, OzUserFormManager.Instance.Export(UserForm));
            sysmsg.Params.TryAdd(KEY_Name, UserForm.Name);
            return sysmsg.Encode();
        }

        /// <summary>
        /// With randomType, "Survey" becomes "Survey__r__" followed by eight random characters;
        /// otherwise the name is unchanged.
        /// </summary>
        private static string randomizeName(string name, bool randomType)
        {
            if (!randomType) return name;
            return $"{name}__r__{CyneTraStrings.RandomString(8)}";
        }

        /// <summary>
        /// Returns null unless the message decodes to a FORM command that Parse can display.
        /// </summary>
        public static OzGPC DisplayFormMessage(OzMessage message)
        {
            OzMessageSystem sysmsg = OzMessageSystem.Decode(message);
            if (sysmsg == null) return null;
            if (sysmsg.Command != OzMessageSystem_Form.SYSMSG_FORM) return null;
            OzGPC_FormMessage to = new OzGPC_FormMessage();
            if (!to.Parse(message, sysmsg)) return null;
            return to;
        }
    }
}
