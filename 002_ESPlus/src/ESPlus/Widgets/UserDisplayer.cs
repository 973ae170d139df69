/*
 * Shows connected users as rows in a details list, one row per user ID, and keeps those rows
 * current as the server reports activity. SetOrUpdateUserItem finds a row by comparing the first
 * column with the user ID, then either adds a new row or rewrites its changing columns; RemoveUser
 * and ClearAll drop rows. Each public method can be called from any thread, because it first
 * re-invokes itself on the control's UI thread. The injected ServiceTypeNameMatcher turns a
 * service key into the text shown in the service column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESPlus.Core;

namespace ESPlus.Widgets
{
    public partial class UserDisplayer : UserControl, ESFramework.Server.UserManagement.IUserDisplayer
    {
        public UserDisplayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts as the default matcher, so GetServiceName can be called even if no matcher is
        /// ever assigned.
        /// </summary>
        IServiceTypeNameMatcher typeNameMatcher = new DefaultServiceTypeNameMatcher();
        public IServiceTypeNameMatcher ServiceTypeNameMatcher
        {
            set
            {
                // Assigning null puts back a fresh default matcher instead of storing null.
                this.typeNameMatcher = value == null ? new DefaultServiceTypeNameMatcher() : value;
            }
        }
    
        public void SetOrUpdateUserItem(string userID, int justServiceKey,  long totalDataLen,string userAddress, long totalReqCount) 
        {
            // Invoke is synchronous, so a worker thread calling this waits until the UI thread has
            // run the same method with the same arguments.
            if (this.InvokeRequired)
            {
                object[] paras = new object[] { userID, justServiceKey, totalDataLen, userAddress, totalReqCount };
                Invoke(new ESBasic.CbGeneric<string, int,  long, string, long>(this.SetOrUpdateUserItem), paras);
            }
            else
            {   
                string serviceLocalName = typeNameMatcher.GetServiceName(justServiceKey);

                ListViewItem item = null;
                // This is a linear scan over all rows, and the first row whose trimmed first
                // column equals userID wins; userID itself is not trimmed.
                foreach (ListViewItem itm in listView1.Items)
                {
                    if (itm.SubItems[0].Text.Trim() == userID)
                    {
                        item = itm;
                        break;
                    }
                }

                if (item == null)//add
                {
                    // The seven values follow the seven designer columns: ID, time first seen,
                    // total data length, service name, address, request count and last update
                    // time.
                    string[] values = new string[] { userID, DateTime.Now.ToString(), totalDataLen.ToString(), serviceLocalName, userAddress, totalReqCount.ToString(), DateTime.Now.ToString() };
                    item = new ListViewItem(values);
                    this.listView1.Items.Add(item);
                }
                else //update
                {
                    // Only columns 2, 3, 5 and 6 are rewritten, so the first-seen time in column 1
                    // and the address in column 4 keep the values they had when the row was added.
                    item.SubItems[2].Text = totalDataLen.ToString();
                    item.SubItems[3].Text = serviceLocalName;                   
                    item.SubItems[5].Text = totalReqCount.ToString();
                    item.SubItems[6].Text = DateTime.Now.ToString();   
                }
            }
        }

        /// <summary>
        /// Removes only the first row that matches; if no row matches, nothing changes. The cause
        /// argument is passed along when the call is marshalled but plays no part in the removal.
        /// </summary>
        public void RemoveUser(string userID, string cause)
        {
            if (this.InvokeRequired)
            {
                object[] paras = new object[] { userID, cause };
                Invoke(new ESBasic.CbGeneric<string, string>(this.RemoveUser), paras);
            }
            else
            {
                foreach (ListViewItem itm in listView1.Items)
                {
                    if (itm.SubItems[0].Text.Trim() == userID)
                    {
                        listView1.Items.Remove(itm);
                        break;
                    }
                }
            }
        }

        public void ClearAll()
        {
            if (this.InvokeRequired)
            {
                Invoke(new ESBasic.CbSimple(this.ClearAll));
            }
            else
            {
                listView1.Items.Clear();
            }
        }
    }
}
