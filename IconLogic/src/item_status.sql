-- The item status database (item_status.db) that the sync application writes and IconLogic reads.
-- Paths are relative to the sync root and use '/'; status is an ItemSyncStatus, lock_owner a
-- LockOwner, and last_updated rises with every change.
CREATE TABLE item_status (
    path         TEXT PRIMARY KEY,
    status       INTEGER NOT NULL DEFAULT 0,
    lock_owner   INTEGER NOT NULL DEFAULT 0,
    last_updated INTEGER NOT NULL DEFAULT 0
);

-- Holds 'sync_root_sys_path', whose value is the sync root and whose last_updated changes with it.
CREATE TABLE item_status_configuration (
    name         TEXT PRIMARY KEY,
    value        TEXT,
    last_updated INTEGER NOT NULL DEFAULT 0
);

-- DataBaseVersion.ALLOW_LOCK_OWNER
PRAGMA user_version = 2;
