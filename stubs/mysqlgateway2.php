<?php
// Stands in for the app's ticket server (mysqlgateway2.php54): runs ?query= on the paradise database.
mysqli_report(MYSQLI_REPORT_OFF);
$db = new mysqli('localhost', 'root', '', 'paradise');
$db->set_charset('utf8mb4');
$res = $db->query($_GET['query'] ?? '');
if ($res === false) {
    http_response_code(500);
    echo $db->error;
} elseif ($res === true) {
    echo preg_match('/^\s*insert/i', $_GET['query']) ? $db->insert_id : $db->affected_rows;
} else {
    $rows = [];
    while ($row = $res->fetch_assoc()) {
        $rows[] = array_map(fn($v) => $v === null ? '' : (string)$v, $row);
    }
    if ($rows) echo json_encode($rows, JSON_UNESCAPED_SLASHES | JSON_UNESCAPED_UNICODE);
}
