/*
 * Holds one queued request: its code, the line of text sent to the server, an optional object used
 * after the reply, its creation time, and a lifetime after which isDeprecate returns true.
 */
using System;

namespace db_client_new.Commands
{
    public class Command
    {
        /// <summary>
        /// 86400000 ms is 24 hours.
        /// </summary>
        public const int STANDART_LIFETIME = 86400000;

        public int Code { get; set; }
        public string Statements { get; set; }
        public object Obj { get; set; }
        public DateTime Created { get; set; }
        public int LifeTime { get; set; }// время жизни команды в миллисекундах

        public Command(int code, string statements)
        {
            Code = code;
            Statements = statements;
            Obj = null;
            Created = DateTime.Now;
            LifeTime = STANDART_LIFETIME;
        }

        public Command(int code, string statements, int lifeTime, object o)
        {
            Code = code;
            Statements = statements;
            Obj = o;
            Created = DateTime.Now;
            LifeTime = lifeTime;
        }

        public Command(int code, string statements, int lifeTime)
        {
            Code = code;
            Statements = statements;
            Obj = null;
            Created = DateTime.Now;
            LifeTime = lifeTime;
        }

        /// <summary>
        /// For example, a command created with lifeTime 5000 returns true once more than 5 s have
        /// passed; age counts from construction, not from when the command is sent.
        /// </summary>
        public bool isDeprecate()
        {
            return (DateTime.Now - Created).TotalMilliseconds > LifeTime;
        }
    }
}
