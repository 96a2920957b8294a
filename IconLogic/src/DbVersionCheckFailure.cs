/*
 * Two exception types for failed database version and table checks, each taking an optional
 * message and adding no other state.
 */
using System;

namespace IconLogic
{    
    public class DbVersionCheckFailure : Exception
    {
        public DbVersionCheckFailure() {}
        
        public DbVersionCheckFailure(string message) : base(message) {}
    }
    
    public class DbTableCheckFailure : Exception
    {
        public DbTableCheckFailure() {}
        
        public DbTableCheckFailure(string message) : base(message) {}
    }
}
